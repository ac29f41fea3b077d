namespace TorroZo.Common.Directory;

/// <summary>The scope whose enabled countries are read or replaced, and the countries.</summary>
public class CountryAssociationData
{
    public long AccountId { get; set; }
    public long SalesChannelId { get; set; }
    public long SiteId { get; set; }
    public long ShippingMethodId { get; set; }
    public bool SkipCache { get; set; }
    public CountryCollection Countries { get; set; }
}
