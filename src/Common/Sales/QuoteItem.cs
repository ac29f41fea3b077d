/*
 * A quote item holds the product, variant and measure unit, how many base units one of its units
 * holds, names and SKUs, and the default picture's file id and access path. It also holds the
 * quantity, the unit price excluding tax, and the subtotal with its tax.
 */
namespace TorroZo.Common.Sales;

public class QuoteItem : BaseEntity
{
    public long ProductId { get; set; }
    public long ProductVariantId { get; set; }
    public long MeasureUnitId { get; set; }
    public long BaseMeasureUnitId { get; set; }
    public string MeasureUnitName { get; set; }
    /// <summary>
    /// Defaults to 1, so an item whose unit is the base unit needs no value set.
    /// </summary>
    public decimal MeasureVolumeInBaseUnit { get; set; } = 1;
    public string ItemName { get; set; }
    public string ProductSku { get; set; }
    public string ProductVariantSku { get; set; }
    public string ProductVariantName { get; set; }
    public long DefaultPictureFileItemId { get; set; }
    public string DefaultPictureDirectAccessPath { get; set; }
    public string DefaultPictureDirectAccessDomain { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPriceExclTax { get; set; }
    public decimal SubtotalExclTax { get; set; }
    public decimal SubtotalTax { get; set; }
}
