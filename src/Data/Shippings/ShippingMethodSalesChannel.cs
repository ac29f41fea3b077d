namespace TorroZo.Data.Shippings;

/// <summary>Links a shipping method to a sales channel.</summary>
public class ShippingMethodSalesChannel : BaseEntity
{
    public long ShippingMethodId { get; set; }
    public long SalesChannelId { get; set; }
}
