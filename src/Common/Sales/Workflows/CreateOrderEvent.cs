/*
 * A workflow event for order creation, with failure counts, their threshold and the next scheduled
 * run time.
 */
using TorroZo.Common.Workflows;

namespace TorroZo.Common.Sales.Workflows;

public class CreateOrderEvent : IWorkflowEvent
{
    public string EventId { get; set; }
    public int FailedAttemptsThreshold { get; set; }
    public int FailedAttemptsSinceLastSuccessfulRun { get; set; }
    public DateTime ScheduledNextRunOnUtc { get; set; }
}
