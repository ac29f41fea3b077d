/*
 * A menu entry that links to a piece of site content and carries up to five routes. GetPermalink
 * takes the first non-null route, checked in this order: content, post category, product, product
 * category and promotion product category. It returns that route's UrlExpression. If no route is
 * set, or if the chosen route's UrlExpression is null, it calls OeCore.GetContentUrl with the
 * content type, the Name and an id chosen by the type. That id is SiteProductId for products,
 * SitePostCategoryId for post categories, SiteContentId for pages, posts, news pages and forums,
 * and the item's own Id for any other type.
 */
using TorroZo.Common.Entities;

namespace TorroZo.Common.Sites;

/// <summary>A menu entry of a site (EntityType OSite, EntityId the site); groups are menus.</summary>
public class OSiteNavigationItem : BaseEntity
{
    public long AccountId { get; set; }
    public EntityType EntityType { get; set; }
    public long EntityId { get; set; }
    public long SiteId { get; set; }
    public long ParentId { get; set; }
    public long MenuId { get; set; }
    public long LanguageId { get; set; }
    public string Name { get; set; }
    public OSiteContentType SiteContentType { get; set; }
    /// <summary>
    /// Used as the fallback id only for Page, Post, NewsPage and Forum items; for example, a Post
    /// item with no routes and SiteContentId 7 gets GetContentUrl(Post, Name, 7, true).
    /// </summary>
    public long SiteContentId { get; set; }
    public long SitePostCategoryId { get; set; }
    public long SiteProductId { get; set; }
    public int SortOrder { get; set; }
    public bool IsHomePage { get; set; }
    public string PromotionIdsInString { get; set; }
    public OSiteRoute SiteContentPermalink { get; set; }
    public OSiteRoute SitePostCategoryPermalink { get; set; }
    public OSiteRoute SiteProductPermalink { get; set; }
    public OSiteRoute SiteProductCategoryPermalink { get; set; }
    public OSiteRoute PromotionProductCategoryPermalink { get; set; }

    /// <summary>The URL the item leads to: its route's, else the standard one of its content.</summary>
    public string GetPermalink() =>
        (SiteContentPermalink ?? SitePostCategoryPermalink ?? SiteProductPermalink ?? SiteProductCategoryPermalink ??
         PromotionProductCategoryPermalink)?.UrlExpression ??
        OeCore.GetContentUrl(SiteContentType, Name, SiteContentType switch
        {
            OSiteContentType.Product => SiteProductId,
            OSiteContentType.PostCategory => SitePostCategoryId,
            OSiteContentType.Page or OSiteContentType.Post or OSiteContentType.NewsPage or OSiteContentType.Forum => SiteContentId,
            _ => Id
        }, true);
}
