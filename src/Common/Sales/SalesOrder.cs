namespace TorroZo.Common.Sales;

public class SalesOrder : BaseEntity
{
    public long AccountId { get; set; }
    public long CustomerId { get; set; }
    public long ShippingMethodId { get; set; }
    public decimal ItemsSubtotalExclTax { get; set; }
    public decimal ItemsSubtotalTax { get; set; }
    public decimal ShippingCostExclTax { get; set; }
    public decimal ShippingCostTax { get; set; }
    public decimal OrderTotalExclTax { get; set; }
    public decimal OrderTotalTax { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public List<SalesOrderItem> OrderItems { get; set; } = new();
}
