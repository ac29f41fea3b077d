/*
 * Wraps the site data commands with input guards, normalizing host names before lookup and
 * answering invalid ids or sites with null without a data call. Site settings and the FQDN cache
 * lookup both go through GetSiteCacheAsync. The settings path can also pull field definitions from
 * EntityFieldManager to fill in missing values.
 */
using TorroZo.Common.Directory;
using TorroZo.Common.Entities;
using TorroZo.Common.Payments;
using TorroZo.Common.Shipping;
using TorroZo.Common.Sites;
using TorroZo.Data.Sites;
using TorroZo.Core.Entities;

namespace TorroZo.Core.Sites;

public static class OSiteManager
{
    public static Task<OSite> GetSiteAsync(long siteId, bool skipCache = false)
    {
        if (siteId <= 0)
            return Task.FromResult<OSite>(null);
        return OSiteCommand.GetOSiteAsync(siteId, skipCache);
    }


    public static Task<OSite> CreateSiteAsync(OSite site)
    {
        if (!(site?.AccountId > 0))
            return Task.FromResult<OSite>(null);
        return OSiteCommand.CreateSiteAsync(site);
    }


    public static Task<OSite> GetSiteByFqdnAsync(string fqdn)
    {
        if (fqdn.IsNullOrEmpty())
            return Task.FromResult<OSite>(null);
        fqdn = fqdn.ToLower();
        if (fqdn.StartsWith("www."))
            fqdn = fqdn.Substring(4);
        if (fqdn.EndsWith(".local"))
            fqdn = fqdn.Substring(0, fqdn.Length - 6);
        // The longer environment suffixes are removed before the bare "torrozo.site", so their
        // dots and environment labels go with them. The reverse order would leave fragments such
        // as "shop.beta.".
        fqdn = fqdn.Replace(".beta.torrozo.site", string.Empty)
                   .Replace(".uat.torrozo.site", string.Empty)
                   .Replace(".dev.torrozo.site", string.Empty)
                   .Replace(".torrozo.site", string.Empty);
        return OSiteCommand.GetOSiteByFqdnAsync(fqdn);
    }


    public static Task<OSiteCollection> GetSitesAsync(
        int pageIndex, int pageSize,
        long accountId)
    {
        // Only active sites are listed; the status is fixed here and is not taken from the caller.
        return OSiteCommand.GetSitesAsync(pageIndex, pageSize, accountId, EntityStatus.Active);
    }


    public static async Task<OSite> UpdateSiteAsync(OSite site)
    {
        // Both the site id and the account id must be positive.
        if (!(site?.Id > 0) || !(site?.AccountId > 0))
            return null;
        return await OSiteCommand.UpdateSiteAsync(site);
    }


    public static async Task<EntityFieldValueCollection> GetSiteSettingsAsync(long siteId,
        bool generateMissingEntityFieldValues = false)
    {
        var siteCache = await GetSiteCacheAsync(siteId);
        var values = siteCache?.SiteSettings;
        if (generateMissingEntityFieldValues)
        {
            int accountId = 0, groupPolicyId = 0;
            EntityType entityType = EntityType.OSiteSettings;
            long groupEntityId = 0L;
            // The filter is the settings entity type with the site id as entity reference id.
            // Because the entity type is set, GetFieldsAsync skips its empty shortcut even though
            // accountId is zero.
            var settingFields = await EntityFieldManager.GetFieldsAsync(
                accountId, groupPolicyId, entityType, groupEntityId,
                null, 0, null,
                null, null, siteId);
            // Missing values are added only when the cache had a settings collection. With no
            // cache, the fresh empty collection below is returned with no generated values.
            values?.GenerateMissingEntityFieldValues(settingFields);
        }

        return values ?? new EntityFieldValueCollection();
    }


    public static Task<OSiteCache> GetSiteCacheAsync(long siteId)
    {
        // Unlike GetSiteAsync, there is no id check here; the id goes straight to the command.
        return OSiteCommand.GetSiteCacheAsync(siteId);
    }


    public static async Task<OSiteCache> GetSiteCacheByFqdnAsync(string fqdn)
    {
        var site = await GetSiteByFqdnAsync(fqdn);
        if (site is {Id: > 0})
            return await GetSiteCacheAsync(site.Id);
        return null;
    }


    public static Task<OSiteCache> RebuildSiteCacheAsync(long siteId,
        OSite site = null,
        OSiteNavigationItemCollection siteNavigationItems = null,
        ShippingMethodCollection shippingMethods = null,
        PaymentSolutionCollection enabledPaymentSolutions = null,
        CountryCollection enabledCountries = null,
        LanguageCollection enabledLanguages = null,
        bool skipCache = false)
    {
        // A site id of zero or less returns null without a rebuild. The optional parts are passed
        // through as given, null included.
        if (0 < siteId)
            return OSiteCommand.RebuildSiteCacheAsync(siteId, site, siteNavigationItems, shippingMethods,
                enabledPaymentSolutions,
                enabledCountries, enabledLanguages, skipCache);
        return Task.FromResult<OSiteCache>(null);
    }
}
