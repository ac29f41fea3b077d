/*
 * Looks up links between methods and sites by method id, site id or both.
 */
namespace TorroZo.Common.Shipping;

/// <summary>0 filters nothing.</summary>
public class ShippingMethodSiteQuery
{
    public long ShippingMethodId { get; set; }
    public long SiteId { get; set; }
}
