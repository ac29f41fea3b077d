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
    public string AccountName { get; set; }
    public string CustomerName { get; set; }
    public string CustomerEmail { get; set; }
    public string CustomerPhoneNumber { get; set; }
    public string CustomerContactFirstName { get; set; }
    public string CustomerContactLastName { get; set; }
    public string CustomerContactEmail { get; set; }
    public string CustomerContactUserEmail { get; set; }
    public string CustomerContactMobileNumber { get; set; }
    public string CurrencyDisplay { get; set; }
    public decimal ShippingCostDiscountExclTax { get; set; }
    public decimal ShippingCostDiscountTax { get; set; }
    public decimal OrderTotal { get; set; }
}
