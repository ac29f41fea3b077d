/*
 * Reads, creates and deletes links between shipping methods and sites in EntityStore. Creation and
 * deletion look links up through GetShippingMethodSitesAsync, so they use the same matching rule.
 */
using TorroZo.Common.Shipping;

namespace TorroZo.Data.Shippings;

public static class ShippingMethodSiteCommand
{
    /// <summary>
    /// A null query, or an id of zero or less, leaves that side unfiltered. A null query therefore
    /// lists every link.
    /// </summary>
    public static async Task<ShippingMethodSiteCollection> GetShippingMethodSitesAsync(ShippingMethodSiteQuery query) =>
        (await EntityStore.ListAsync<ShippingMethodSite>(l => (query == null || query.ShippingMethodId <= 0 || l.ShippingMethodId == query.ShippingMethodId) &&
            (query == null || query.SiteId <= 0 || l.SiteId == query.SiteId))).ToCollection<ShippingMethodSite, ShippingMethodSiteCollection>();

    /// <summary>Links the method to the site, once: an existing link is returned as it is.</summary>
    public static async Task<ShippingMethodSite> CreateShippingMethodSiteAsync(ShippingMethodSite link) =>
        (await GetShippingMethodSitesAsync(new ShippingMethodSiteQuery { ShippingMethodId = link.ShippingMethodId, SiteId = link.SiteId }))
        .FirstOrDefault() ?? await EntityStore.InsertAsync(link);

    /// <summary>
    /// Returns false without a store call when either id is not positive. It returns true only when
    /// at least one link was deleted.
    /// </summary>
    public static async Task<bool> DeleteShippingMethodSiteAsync(long shippingMethodId, long siteId) =>
        shippingMethodId > 0 && siteId > 0 && await EntityStore.DeleteManyAsync<ShippingMethodSite>(
            (await GetShippingMethodSitesAsync(new ShippingMethodSiteQuery { ShippingMethodId = shippingMethodId, SiteId = siteId })).Select(l => l.Id)) > 0;
}
