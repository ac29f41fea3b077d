namespace TorroZo.Common.Sites;

public class OSite : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
    /// <summary>The site's label under the platform domain: "shop" for shop.torrozo.site.</summary>
    public string SubDomainName { get; set; }
    /// <summary>The site's own (custom) domain.</summary>
    public string DefaultDomainName { get; set; }
    public long DefaultLanguageId { get; set; }
    public long DefaultCurrencyId { get; set; }
    public long ActiveThemeId { get; set; }
    public long SalesChannelId { get; set; }
}
