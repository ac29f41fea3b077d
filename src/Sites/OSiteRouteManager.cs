/*
 * Builds, resolves and saves site URL routes. Route generation turns a content item into a route
 * whose URL comes from the content type, name and id, with blank meta fields falling back to the
 * content name. The id is then placed in the field matching the content type before the route
 * command stores the route. Permalink lookup normalizes the path, answers "/products/{id}" paths
 * and the site root without the route command, and passes every other path to the command. Create
 * and update share a check that rejects routes with no URL or no site.
 */
using System.Threading.Tasks;
using TorroZo.Common.Boilerplate;
using TorroZo.Common.Sites;
using TorroZo.Data.Sites;

namespace TorroZo.Core.Sites;

public class OSiteRouteManager
{
    /// <summary>
    /// Returns null when the site id is not positive, or when the content has neither a name nor a
    /// positive id.
    /// </summary>
    public static Task<OSiteRoute> GenerateRouteAsync(long siteId, OSiteContentType contentType,
        string contentName, long contentId, bool standardized = false,
        string promotionIdsInString = null, bool overwriteIfExists = false, string metaKeywords = null,
        string metaDescription = null, string metaTitle = null, long entityCategoryId = 0,
        bool isPrimary = true)
    {
        if (siteId > 0 && (contentName.IsNotNullOrEmpty() || contentId > 0))
        {
            var newRoute = new OSiteRoute
            {
                UrlExpression = OeCore.GetContentUrl(contentType, contentName, contentId, standardized),
                SiteId = siteId,
                SiteContentType = contentType,
                MetaKeywords = metaKeywords.IsNullOrEmpty() ? contentName : metaKeywords,
                MetaDescription = metaDescription.IsNullOrEmpty() ? contentName : metaDescription,
                MetaTitle = metaTitle.IsNullOrEmpty() ? contentName : metaTitle,
                IsPrimary = isPrimary
            };
            // The content id goes into the field for its type: FileItemId for files, SiteContentId
            // for posts and pages, EntityCategoryId for post and product categories, ProductId for
            // products. Those other types also take entityCategoryId as the route's category.
            // Coupon routes store the promotion id string instead of the content id, and any other
            // type is logged and throws.
            switch (contentType)
            {
                case OSiteContentType.File:
                    newRoute.FileItemId = contentId;
                    newRoute.EntityCategoryId = entityCategoryId;
                    break;
                case OSiteContentType.Post:
                case OSiteContentType.Page:
                    newRoute.SiteContentId = contentId;
                    newRoute.EntityCategoryId = entityCategoryId;
                    break;
                case OSiteContentType.PostCategory:
                case OSiteContentType.ProductCategory:
                    newRoute.EntityCategoryId = contentId;
                    break;
                case OSiteContentType.PromotionCoupon:
                    newRoute.PromotionIdsInString = promotionIdsInString;
                    newRoute.EntityCategoryId = entityCategoryId;
                    break;
                case OSiteContentType.Product:
                    newRoute.ProductId = contentId;
                    newRoute.EntityCategoryId = entityCategoryId;
                    break;
                default:
                    OeCore.LogError("Unable to identify content type for valid domain route");
                    throw new TorroZoException("Unable to identify content type for valid domain route", false);
            }

            return OSiteRouteCommand.GenerateRouteAsync(newRoute, overwriteIfExists);
        }

        return Task.FromResult<OSiteRoute>(null);
    }

    public static async Task<OSiteRoute> GetPermalinkRouteAsync(long siteId, string permalink, string domain = null,
        bool skipCache = false)
    {
        if (siteId <= 0)
        {
            return null;
        }

        permalink = PurifyPermalink(permalink);
        // The prefix check is case-sensitive, so only lowercase "/products/" takes this path.
        // Example: "/products/42/" is stripped to "42", giving a route with ProductId 42; a tail
        // that does not parse to a positive number falls through to the normal lookup.
        if (permalink.StartsWith("/products/"))
        {
            // first parse the permalink to see if its a product route special link
            long productId =
                (permalink.ToLower().Replace("/products/", string.Empty).Trim('/'))
                .GetLongIntegerValueFromObject();
            if (productId > 0)
            {
                return new OSiteRoute
                {
                    DomainExpression = domain,
                    EntityCategoryId = 0,
                    SiteContentType = OSiteContentType.Product,
                    SiteId = siteId,
                    SiteContentId = 0,
                    ProductId = productId,
                    Status = EntityStatus.Approved,
                    UrlExpression = new OSiteNavigationItem()
                    {
                        SiteProductId = productId, SiteContentType = OSiteContentType.Product
                    }.GetPermalink()
                };
            }
        }

        // After PurifyPermalink this is the root path. It resolves to the home navigation item, or
        // to null when there is none, and never reaches the route command.
        if (permalink.IsNullOrEmpty() || permalink == "/")
        {
            // check if it maps to home post
            var homeNavItem = await OSiteNavigationItemManager.GetHomePageNavigationItemAsync(siteId);
            if (homeNavItem != null && homeNavItem.Id > 0)
            {
                return new OSiteRoute
                {
                    DomainExpression = domain,
                    EntityCategoryId = homeNavItem.SitePostCategoryId,
                    Status = EntityStatus.Approved,
                    SiteContentType = homeNavItem.SiteContentType,
                    SiteId = siteId,
                    SiteContentId = homeNavItem.SiteContentId,
                    UrlExpression = permalink
                };
            }

            return null;
        }

        return await OSiteRouteCommand.GetPermalinkRouteAsync(siteId, permalink, domain, skipCache);
    }

    /// <summary>
    /// Trims, replaces "//" with "/" in a single pass, removes spaces, ensures a leading slash and
    /// cuts any query string. Example: " shop//shoes?page=2" becomes "/shop/shoes", and null or
    /// empty becomes "/". Because the pass is single, "///" only shrinks to "//".
    /// </summary>
    private static string PurifyPermalink(string permalink)
    {
        if (permalink.IsNotNullOrEmpty())
        {
            permalink = permalink.Trim().Replace("//", "/").Replace(" ", string.Empty);
        }

        if (permalink?.StartsWith("/") != true)
        {
            permalink = $"/{permalink}";
        }

        if (permalink.IndexOf('?') > 0)
        {
            permalink = permalink.Substring(0, permalink.IndexOf('?'));
        }
        else if (permalink.StartsWith("?"))
        {
            permalink = "/";
        }

        return permalink;
    }

    public static Task<OSiteRoute> GetPermalinkRouteByIdAsync(long routeId)
    {
        // Non-positive ids give null without a lookup.
        if (routeId <= 0)
        {
            return Task.FromResult<OSiteRoute>(null);
        }

        return OSiteRouteCommand.GetRouteAsync(routeId, false);
    }

    public static Task<OSiteRouteCollection> GetPermalinkRoutesAsync(int pageIndex, int pageSize, long siteId = 0,
        OSiteContentType? siteContentType = null,
        long siteContentId = 0, long entityCategoryId = 0, long productId = 0)
    {
        // A negative page index or page size yields an empty collection, while zero values are
        // passed on to the command.
        if (pageIndex >= 0 && pageSize >= 0)
        {
            return OSiteRouteCommand.GetPermalinkRoutesAsync(pageIndex, pageSize, siteId, siteContentType,
                siteContentId, entityCategoryId, productId);
        }

        return Task.FromResult(new OSiteRouteCollection());
    }

    /// <summary>
    /// Throws TorroZoException, so create and update never reach the data command with a blank URL
    /// or a non-positive site id.
    /// </summary>
    private static void CheckPermalinkRoute(OSiteRoute route)
    {
        if (route.UrlExpression.IsNullOrEmpty())
        {
            throw new TorroZoException("Url is empty.");
        }

        if (route.SiteId <= 0)
        {
            throw new TorroZoException("Site id is not approved.");
        }
    }

    public static Task<OSiteRoute> CreatePermalinkRouteAsync(OSiteRoute siteRoute)
    {
        CheckPermalinkRoute(siteRoute);
        return OSiteRouteCommand.CreatePermalinkRouteAsync(siteRoute);
    }

    public static Task<OSiteRoute> UpdatePermalinkRouteAsync(OSiteRoute siteRoute)
    {
        CheckPermalinkRoute(siteRoute);
        return OSiteRouteCommand.UpdatePermalinkRouteAsync(siteRoute);
    }
}
