/*
 * A route pairs a UrlExpression and a DomainExpression with a content type and the ids of a file,
 * category, content, product or promotions, along with meta tags and an IsPrimary flag;
 * OSiteNavigationItem.GetPermalink reads UrlExpression from routes like these.
 */
namespace TorroZo.Common.Sites;

/// <summary>A permalink of a site: the URL and the content it leads to.</summary>
public class OSiteRoute : BaseEntity
{
    public long SiteId { get; set; }
    public string UrlExpression { get; set; }
    public string DomainExpression { get; set; }
    public OSiteContentType SiteContentType { get; set; }
    public long FileItemId { get; set; }
    public long EntityCategoryId { get; set; }
    public long SiteContentId { get; set; }
    public long ProductId { get; set; }
    public string PromotionIdsInString { get; set; }
    public string MetaKeywords { get; set; }
    public string MetaDescription { get; set; }
    public string MetaTitle { get; set; }
    public bool IsPrimary { get; set; }
}
