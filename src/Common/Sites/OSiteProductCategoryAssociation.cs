namespace TorroZo.Common.Sites;

/// <summary>A product (EntityId) in a site category (EntityCategoryId, a product category menu item).</summary>
public class OSiteProductCategoryAssociation : BaseEntity
{
    public long SiteId { get; set; }
    public long EntityId { get; set; }
    public long EntityCategoryId { get; set; }
}
