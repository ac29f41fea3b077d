/*
 * A named task of one WorkflowTaskType, belonging to one workflow definition stage.
 */
namespace TorroZo.Common.Workflows;

public class WorkflowTask : BaseEntity
{
    public long WorkflowDefinitionStageId { get; set; }
    public string Name { get; set; }
    public WorkflowTaskType TaskType { get; set; }
}
