namespace TorroZo.Common.Sites;

/// <summary>A product's (EntityId) name and description, and its route on the site.</summary>
public class OSiteProductAndRoute
{
    public long EntityId { get; set; }
    public long SiteId { get; set; }
    public string Name { get; set; }
    public string ShortDescription { get; set; }
    public string UrlExpression { get; set; }
    public string MetaTitle { get; set; }
    public string MetaDescription { get; set; }
    public string MetaKeywords { get; set; }
}
