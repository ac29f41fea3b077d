namespace TorroZo.Common.Shipping;

/// <summary>Links a shipping method to a site.</summary>
public class ShippingMethodSite : BaseEntity
{
    public long ShippingMethodId { get; set; }
    public long SiteId { get; set; }
}
