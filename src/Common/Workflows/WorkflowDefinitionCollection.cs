/*
 * A typed collection of WorkflowDefinition entities over the shared base collection.
 */
namespace TorroZo.Common.Workflows;

public class WorkflowDefinitionCollection : BaseEntityCollection<WorkflowDefinition>
{
}
