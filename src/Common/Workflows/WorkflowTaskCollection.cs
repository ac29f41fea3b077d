/*
 * A typed collection of WorkflowTask entities over the shared base collection.
 */
namespace TorroZo.Common.Workflows;

public class WorkflowTaskCollection : BaseEntityCollection<WorkflowTask>
{
}
