/*
 * The paging and filters of a site product search: site category, product, variant, price group
 * and name keywords.
 */
namespace TorroZo.Common.Sites;

public class SiteProductSearchQuery
{
    public long SiteId { get; set; }
    public long SiteProductCategoryId { get; set; }
    public long ProductId { get; set; }
    public long ProductVariantId { get; set; }
    public long PriceGroupId { get; set; }
    public string NameKeywords { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}
