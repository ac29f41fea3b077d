namespace TorroZo.Common.Workflows;

/// <summary>The queues that jobs are published to; each name is a queue of its own.</summary>
public enum JobQueueType
{
    GeneralMessageCourierJob,
    OwnerEntityCreated,
    PrimarySystemMessage,
    ProductStockUpdatedPostProcess,
    SystemHighP1Queue,
    SystemP2Queue,
    UpdateOSiteProperty,
    UpdateProductSearchData,
    WarehouseProductStockQuickViewUpdateHandler,
    WarehouseProductStockSalesActionHandler,
    WarehouseProductStockUpdateHandler
}
