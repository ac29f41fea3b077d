/*
 * The workflow job event for order creation; it adds nothing to WorkflowJobEvent.
 */
using TorroZo.Common.Workflows;

namespace TorroZo.Common.Sales.Workflows;

public class CreateOrderJobEvent : WorkflowJobEvent
{
}
