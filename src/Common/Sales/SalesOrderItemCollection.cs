/*
 * A collection of sales order items; it adds no members to its base.
 */
namespace TorroZo.Common.Sales;

public class SalesOrderItemCollection : BaseEntityCollection<SalesOrderItem>
{
}
