/*
 * Reads sales order items, singly by id or all of one order by the order id they are stored under.
 */
using TorroZo.Common.Sales;

namespace TorroZo.Data.Sales;

public static class SalesOrderItemCommand
{
    public static Task<SalesOrderItem> GetSalesOrderItemAsync(long orderItemId) => EntityStore.GetAsync<SalesOrderItem>(orderItemId);

    public static async Task<SalesOrderItemCollection> GetSalesOrderItemsAsync(long orderId, bool skipCache) =>
        (await EntityStore.ListAsync<SalesOrderItem>(i => i.SalesOrderId == orderId)).ToCollection<SalesOrderItem, SalesOrderItemCollection>();
}
