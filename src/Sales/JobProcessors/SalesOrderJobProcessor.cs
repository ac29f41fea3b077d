/*
 * Handles CreateOrderEvent jobs by writing an informational log line and reporting success,
 * without reading the event.
 */
using TorroZo.Common.Sales.Workflows;
using TorroZo.Core.Workflows;

namespace TorroZo.Core.Sales.JobProcessors;

public class SalesOrderJobProcessor : JobProcessor<CreateOrderEvent>
{
    protected override async Task<bool> ProcessAsync(CreateOrderEvent message)
    {
        OeCore.LogInformation("I am not implemented yet");
        return true;
    }
}
