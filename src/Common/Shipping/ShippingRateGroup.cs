/*
 * A named group of shipping rates within an account.
 */
namespace TorroZo.Common.Shipping;

public class ShippingRateGroup : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
}
