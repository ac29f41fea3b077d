namespace TorroZo.Common.Workflows;

/// <summary>A queued event about an entity that JobEventHandler&lt;T&gt; consumes.</summary>
public class WorkflowJobEvent
{
    public string EntityId { get; set; }
    public int FailedAttemptsThreshold { get; set; }
    public int FailedAttemptsSinceLastSuccessfulRun { get; set; }
    public DateTime ScheduledNextRunOnUtc { get; set; }
}
