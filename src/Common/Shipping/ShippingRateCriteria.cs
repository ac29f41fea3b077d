namespace TorroZo.Common.Shipping;

/// <summary>Where a rate applies: an empty limit list limits nothing, an empty exclude list excludes nothing.</summary>
public class ShippingRateCriteria
{
    public List<long> LimitedToCountryIds { get; set; } = new();
    public List<long> ExcludeCountryIds { get; set; } = new();
    public List<long> LimitedToSiteIds { get; set; } = new();
    public List<long> ExcludeSiteIds { get; set; } = new();
    public List<long> LimitedToAddressLocationIds { get; set; } = new();
    public List<long> ExcludeAddressLocationIds { get; set; } = new();
}
