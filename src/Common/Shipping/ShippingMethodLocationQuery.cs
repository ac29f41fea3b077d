/*
 * Looks up links between methods and locations by method id, location id or both.
 */
namespace TorroZo.Common.Shipping;

/// <summary>0 filters nothing.</summary>
public class ShippingMethodLocationQuery
{
    public long ShippingMethodId { get; set; }
    public long AddressLocationId { get; set; }
}
