/*
 * A named shipping method of an account and the way its rate is calculated.
 */
namespace TorroZo.Common.Shipping;

public class ShippingMethod : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
    public ShippingRateCalculationType RateCalculationType { get; set; }
}
