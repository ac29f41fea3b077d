/*
 * A typed collection of WorkflowTransition entities over the shared base collection.
 */
namespace TorroZo.Common.Workflows;

public class WorkflowTransitionCollection : BaseEntityCollection<WorkflowTransition>
{
}
