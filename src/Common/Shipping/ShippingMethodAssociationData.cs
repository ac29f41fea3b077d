namespace TorroZo.Common.Shipping;

/// <summary>The filters of a shipping method lookup, or the one scope whose methods are replaced.</summary>
public class ShippingMethodAssociationData
{
    public long AccountId { get; set; }
    public EntityStatus[] Statuses { get; set; }
    public long CountryId { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
    public long AddressLocationId { get; set; }
    public string ShippingPostcode { get; set; }
    public bool SkipCache { get; set; }
    public ShippingMethodCollection ShippingMethods { get; set; }
}
