using TorroZo.Common.Products;

namespace TorroZo.Common.Sites;

/// <summary>A product as a site shows it, with the site categories (product category menu items) it is in.</summary>
public class OSiteProduct : Product
{
    public long SiteId { get; set; }
    public OSiteNavigationItemCollection AssociatedSiteProductCategories { get; set; } = new();
    public string DefaultVariantSku => DefaultVariant?.Sku;
    public string DefaultVariantName => DefaultVariant?.Name;
    public string DefaultPictureDirectAccessPath { get; set; }
    public string DefaultPictureDirectAccessDomain { get; set; }
}
