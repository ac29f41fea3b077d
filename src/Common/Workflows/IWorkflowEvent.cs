/*
 * Declares what every queued workflow event exposes: its id, failure counters and next scheduled
 * run time.
 */
namespace TorroZo.Common.Workflows;

/// <summary>A queued event that JobProcessor&lt;T&gt; consumes.</summary>
public interface IWorkflowEvent
{
    string EventId { get; set; }
    int FailedAttemptsThreshold { get; set; }
    int FailedAttemptsSinceLastSuccessfulRun { get; set; }
    DateTime ScheduledNextRunOnUtc { get; set; }
}
