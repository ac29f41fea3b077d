/*
 * A line of a sales order: product and variant, quantity, a unit price split into its net and tax
 * parts, discount, subtotals and tax rate.
 */
namespace TorroZo.Common.Sales;

public class SalesOrderItem : BaseEntity
{
    public long SalesOrderId { get; set; }
    public long ProductId { get; set; }
    public long ProductVariantId { get; set; }
    public string ItemName { get; set; }
    public string ProductSku { get; set; }
    public string ProductVariantSku { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPriceExclTax { get; set; }
    public decimal UnitPriceTax { get; set; }
    public decimal Discount { get; set; }
    /// <summary>
    /// Starts at 1 rather than 0, so an item that never sets it does not carry a zero volume.
    /// </summary>
    public decimal MeasureVolumeInBaseUnit { get; set; } = 1;
    public decimal SubtotalExclTax { get; set; }
    public decimal SubtotalTax { get; set; }
    public decimal TaxRate { get; set; }
}
