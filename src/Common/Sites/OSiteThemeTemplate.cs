namespace TorroZo.Common.Sites;

public class OSiteThemeTemplate : BaseEntity
{
    public long AuthorAccountId { get; set; }
    public long AuthorContactId { get; set; }
    public string Name { get; set; }
    public decimal Price { get; set; }
    public long PurchaseCurrencyId { get; set; }
    /// <summary>The one site the template is made for; 0 for any.</summary>
    public long SpecificForSiteId { get; set; }
    public int Version { get; set; }
}
