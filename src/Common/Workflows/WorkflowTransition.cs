namespace TorroZo.Common.Workflows;

/// <summary>A move to a stage: from a stage, or (from 0) an entry fired by ExecutionTriggerType.</summary>
public class WorkflowTransition : BaseEntity
{
    public long AccountId { get; set; }
    public long WorkflowDefinitionId { get; set; }
    public long TransitFromStageId { get; set; }
    public long TransitToStageId { get; set; }
    public WorkflowExecutionTriggerType ExecutionTriggerType { get; set; }
    public WorkflowTransitionCriteriaTranslatorType CriteriaTranslatorType { get; set; }
    public string CriteriaScript { get; set; }
    /// <summary>Read from the target stage; not stored.</summary>
    [Newtonsoft.Json.JsonIgnore] public WorkflowExecutionTriggerType ToStageExecutionTriggerType { get; set; }
}
