/*
 * A typed collection of WorkflowDefinitionStage entities over the shared base collection.
 */
namespace TorroZo.Common.Workflows;

public class WorkflowDefinitionStageCollection : BaseEntityCollection<WorkflowDefinitionStage>
{
}
