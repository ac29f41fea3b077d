/*
 * Sales-order processor for CreateOrderJobEvent messages; HandleAsync only logs a not-implemented
 * notice and reports success.
 */
using TorroZo.Common.Sales.Workflows;
using TorroZo.Core.Workflows;

namespace TorroZo.Core.Sales.Workflows;

public class SalesOrderJobEventHandler : JobEventHandler<CreateOrderJobEvent>
{
    protected override async Task<bool> HandleAsync(CreateOrderJobEvent message)
    {
        OeCore.LogInformation("I am not implemented yet");
        return true;
    }
}
