/*
 * Contract for a workflow event handler with one synchronous Handle call.
 */
namespace TorroZo.Core.Workflows;

public interface IWorkflowEventHandler
{
    void Handle();
}
