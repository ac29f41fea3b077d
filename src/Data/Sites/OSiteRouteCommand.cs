/*
 * Reads and writes site routes, the records that map a URL expression on a site to one piece of
 * content. GenerateRouteAsync loads all of the site's routes once. It uses SameContent to find the
 * content's existing route, and the same in-memory list to make the URL unique, before it inserts
 * or updates. The other lookups filter routes in the store by site, URL and optional domain, or by
 * any mix of positive ids.
 */
using TorroZo.Common.Sites;

namespace TorroZo.Data.Sites;

public static class OSiteRouteCommand
{
    /// <summary>
    /// Two routes point at the same content when their site, content type, file, content and
    /// product agree. The category id counts only for post and product categories, and the
    /// promotion id string only for promotion coupons, so values left in those fields on other
    /// content types are ignored.
    /// </summary>
    private static bool SameContent(OSiteRoute a, OSiteRoute b) => a.SiteId == b.SiteId && a.SiteContentType == b.SiteContentType &&
        a.FileItemId == b.FileItemId && a.SiteContentId == b.SiteContentId && a.ProductId == b.ProductId &&
        (a.SiteContentType is not (OSiteContentType.PostCategory or OSiteContentType.ProductCategory) || a.EntityCategoryId == b.EntityCategoryId) &&
        (a.SiteContentType != OSiteContentType.PromotionCoupon || a.PromotionIdsInString == b.PromotionIdsInString);

    /// <summary>
    /// The route of the content on its site: the existing one, replaced when overwriteIfExists, else a new one. A URL
    /// another content of the site holds gets a "-2", "-3"... suffix.
    /// </summary>
    public static async Task<OSiteRoute> GenerateRouteAsync(OSiteRoute route, bool overwriteIfExists)
    {
        var routes = await EntityStore.ListAsync<OSiteRoute>(r => r.SiteId == route.SiteId);
        var existing = routes.FirstOrDefault(r => SameContent(r, route));
        // Without overwrite the stored route comes back as it is, and the URL on the passed route
        // is never checked.
        if (existing != null && !overwriteIfExists) return existing;
        // Each retry is built from the original URL. If other content holds "shop" and "shop-2",
        // the loop tries "shop-2" and then "shop-3", not "shop-2-3". The match ignores case and
        // skips this content's own existing route, so a route never collides with itself.
        var url = route.UrlExpression;
        for (var n = 2; routes.Any(r => r != existing && string.Equals(r.UrlExpression, route.UrlExpression, StringComparison.OrdinalIgnoreCase)); n++)
            route.UrlExpression = $"{url}-{n}";
        // A new route starts Active. An overwrite takes the stored row's Id and Status, so the
        // store updates that row and the status cannot be changed through this method.
        if (existing == null) route.Status = EntityStatus.Active;
        else (route.Id, route.Status) = (existing.Id, existing.Status);
        return existing == null ? await EntityStore.InsertAsync(route) : await EntityStore.UpdateAsync(route);
    }

    /// <summary>The site's route of the URL (any case), the primary one first; one bound to another domain is skipped.</summary>
    public static async Task<OSiteRoute> GetPermalinkRouteAsync(long siteId, string permalink, string domain, bool skipCache) =>
        (await EntityStore.ListAsync<OSiteRoute>(r => r.SiteId == siteId && string.Equals(r.UrlExpression, permalink, StringComparison.OrdinalIgnoreCase) &&
            (r.DomainExpression.IsNullOrEmpty() || domain.IsNullOrEmpty() || string.Equals(r.DomainExpression, domain, StringComparison.OrdinalIgnoreCase))))
        .OrderByDescending(r => r.IsPrimary).FirstOrDefault();

    public static Task<OSiteRoute> GetRouteAsync(long routeId, bool skipCache) => EntityStore.GetAsync<OSiteRoute>(routeId);

    /// <summary>
    /// A filter of 0 or less, or a null content type, matches every route. Rows are sorted by URL
    /// before paging.
    /// </summary>
    public static async Task<OSiteRouteCollection> GetPermalinkRoutesAsync(int pageIndex, int pageSize, long siteId, OSiteContentType? siteContentType,
        long siteContentId, long entityCategoryId, long productId) =>
        (await EntityStore.ListAsync<OSiteRoute>(r => (siteId <= 0 || r.SiteId == siteId) && (siteContentType == null || r.SiteContentType == siteContentType) &&
            (siteContentId <= 0 || r.SiteContentId == siteContentId) && (entityCategoryId <= 0 || r.EntityCategoryId == entityCategoryId) &&
            (productId <= 0 || r.ProductId == productId)))
        .OrderBy(r => r.UrlExpression).Page<OSiteRoute, OSiteRouteCollection>(pageIndex, pageSize);

    public static Task<OSiteRoute> CreatePermalinkRouteAsync(OSiteRoute route) => EntityStore.InsertAsync(route);
    public static Task<OSiteRoute> UpdatePermalinkRouteAsync(OSiteRoute route) => EntityStore.UpdateAsync(route);
}
