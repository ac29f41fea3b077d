/*
 * The result of an order update: the order, its billing and shipping addresses, the shipping
 * methods it is eligible for, and the items that were changed or removed.
 */
using TorroZo.Common.Addresses;
using TorroZo.Common.Shipping;

namespace TorroZo.Common.Sales;

public class SalesOrderUpdateResponse
{
    public SalesOrder Order { get; set; }
    public Address BillingAddress { get; set; }
    public Address ShippingAddress { get; set; }
    public ShippingMethodCollection EligibleShippingMethods { get; set; }
    public SalesOrderItemCollection UpdatedOrderItems { get; set; }
    public SalesOrderItemCollection RemovedOrderItems { get; set; }
}
