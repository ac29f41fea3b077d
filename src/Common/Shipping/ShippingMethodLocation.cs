namespace TorroZo.Common.Shipping;

/// <summary>Links a shipping method to an address location.</summary>
public class ShippingMethodLocation : BaseEntity
{
    public long ShippingMethodId { get; set; }
    public long AddressLocationId { get; set; }
}
