/*
 * Contract for a job processor with one synchronous Run call.
 */
namespace TorroZo.Core.Workflows;

public interface IJobProcessor
{
    void Run();
}
