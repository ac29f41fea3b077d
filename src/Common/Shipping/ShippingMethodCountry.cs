namespace TorroZo.Common.Shipping;

/// <summary>Links a shipping method to a country.</summary>
public class ShippingMethodCountry : BaseEntity
{
    public long ShippingMethodId { get; set; }
    public long CountryId { get; set; }
}
