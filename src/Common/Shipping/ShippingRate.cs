/*
 * A rate of a shipping method within a rate group, with its calculation type, its tax rate, its
 * exchange rate to the base currency and the criteria for where it applies.
 */
namespace TorroZo.Common.Shipping;

public class ShippingRate : BaseEntity
{
    public long ShippingMethodId { get; set; }
    public long ShippingRateGroupId { get; set; }
    public decimal Rate { get; set; }
    public ShippingRateCalculationType RateCalculationType { get; set; }
    /// <summary>
    /// Starts at 1, the neutral factor, when it is never set.
    /// </summary>
    public decimal RateCurrencyExchangeRateToBase { get; set; } = 1;
    public decimal TaxRate { get; set; }
    public ShippingRateCriteria ShippingRateCriteria { get; set; }
}
