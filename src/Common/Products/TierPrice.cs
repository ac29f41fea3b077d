/*
 * One unit price, and a cost price, for a product or variant within a price group, currency and
 * measure unit, valid between a minimum and a maximum order quantity. It can be flagged as the
 * default price.
 */
namespace TorroZo.Common.Products;

public class TierPrice : BaseEntity
{
    public long AccountId { get; set; }
    public long ProductId { get; set; }
    public long ProductVariantId { get; set; }
    public long TierPriceGroupId { get; set; }
    public long CurrencyId { get; set; }
    public long MeasureUnitId { get; set; }
    public int MinOrderQuantity { get; set; }
    public int MaxOrderQuantity { get; set; }
    public decimal UnitPrice { get; set; }
    public decimal CostPrice { get; set; }
    /// <summary>
    /// This field and the next start at 1, the neutral factor, rather than 0, so a price built
    /// without them still multiplies to itself.
    /// </summary>
    public decimal CurrencyExchangeRateToBaseCurrency { get; set; } = 1;
    public decimal MeasureUnitVolumeToBaseUnit { get; set; } = 1;
    public bool IsDefaultPrice { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
}
