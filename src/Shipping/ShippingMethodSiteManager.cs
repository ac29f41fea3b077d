/*
 * Forwards creation, querying and deletion of shipping-method-to-site links to the site command
 * without checks. Deletion identifies a link by the pair of shipping-method id and site id rather
 * than by a model, so both ids must be supplied.
 */
using System.Threading.Tasks;
using TorroZo.Common.Boilerplate;
using TorroZo.Common.Shipping;
using TorroZo.Data.Shippings;

namespace TorroZo.Core.Shipping;

public static class ShippingMethodSiteManager
{
    public static async Task<ShippingMethodSite> CreateShippingMethodSiteAsync(ShippingMethodSite shippingMethodSite)
    {
        return await ShippingMethodSiteCommand.CreateShippingMethodSiteAsync(shippingMethodSite);
    }

    public static async Task<ShippingMethodSiteCollection> GetShippingMethodSitesAsync(
        ShippingMethodSiteQuery query)
    {
        return await ShippingMethodSiteCommand.GetShippingMethodSitesAsync(query);
    }

    public static async Task<bool> DeleteShippingMethodSiteAsync(long shippingMethodId, long siteId)
    {
        return await ShippingMethodSiteCommand.DeleteShippingMethodSiteAsync(shippingMethodId, siteId);
    }
}
