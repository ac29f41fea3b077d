/*
 * A stored unit of scheduled work for an account, site and sales channel. It carries its type,
 * status and lock flag, and attempt bookkeeping: the last and next attempt times, the attempt
 * count, and the user, workflow or task that made the attempt. Both JsonIgnore statuses are left
 * out of Newtonsoft serialization.
 */
namespace TorroZo.Common.Workflows;

public class Job : BaseEntity
{
    public long AccountId { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
    public JobType JobType { get; set; }
    public JobStatus JobStatus { get; set; }
    public bool IsLocked { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime LastAttemptedOnUtc { get; set; }
    public DateTime NextAttemptOnUtc { get; set; }
    public int TotalAttempts { get; set; }
    public long AttemptedByUserId { get; set; }
    public long AttemptedByWorkflowId { get; set; }
    public long AttemptedByWorkflowTaskId { get; set; }
    /// <summary>Read from the workflow and its current stage; not stored.</summary>
    [Newtonsoft.Json.JsonIgnore] public EntityStatus WorkflowStatus { get; set; }
    [Newtonsoft.Json.JsonIgnore] public EntityStatus CurrentWorkflowStageStatus { get; set; }
}
