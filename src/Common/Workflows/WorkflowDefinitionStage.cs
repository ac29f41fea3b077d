/*
 * One stage of a workflow definition. It records its trigger type, whether moving to the next
 * stage is manual, and its schedule start, interval and cycle length.
 */
namespace TorroZo.Common.Workflows;

public class WorkflowDefinitionStage : BaseEntity
{
    public long WorkflowDefinitionId { get; set; }
    public string Name { get; set; }
    public bool ManualProgressToNextStage { get; set; }
    public WorkflowExecutionTriggerType ExecutionTriggerType { get; set; }
    public int ExecutionScheduleCyclePeriodInterval { get; set; }
    public int ExecutionScheduleCycleLength { get; set; }
    public DateTime ExecutionScheduleStartDateTime { get; set; }
}
