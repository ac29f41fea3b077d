/*
 * A running instance of a workflow definition. It tracks the current stage, when that stage
 * started and its JSON input. It points at its target either as a system entity, by full class
 * name and record id, or as a custom entity.
 */
namespace TorroZo.Common.Workflows;

public class Workflow : BaseEntity
{
    public long AccountId { get; set; }
    public long WorkflowDefinitionId { get; set; }
    public long CurrentStageId { get; set; }
    public DateTime CurrentStageStartedOnUtc { get; set; }
    public string CurrentStageJsonInput { get; set; }
    public long AssociatedUserId { get; set; }
    public long SystemEntityRecordId { get; set; }
    public long CustomEntityRecordId { get; set; }
    public string TargetSystemEntityFullClassName { get; set; }
    public long TargetCustomEntityId { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime LastUpdatedOnUtc { get; set; }
}
