namespace TorroZo.Common.Shipping;

public class ShippingRate : BaseEntity
{
    public long ShippingMethodId { get; set; }
    public long ShippingRateGroupId { get; set; }
    public decimal Rate { get; set; }
    public ShippingRateCriteria ShippingRateCriteria { get; set; }
}
