/*
 * Reads and writes site records and resolves a host name to a site. It keeps one stored OSiteCache
 * per site, bundling the site with its active navigation items, active shipping methods, active
 * payment solutions, enabled countries and enabled languages. GetSiteCacheAsync returns the stored
 * cache or builds one through RebuildSiteCacheAsync. In both cases it reloads the settings, so
 * they are current. A rebuild deletes the site's old cache rows before inserting the new one.
 */
using TorroZo.Common.Directory;
using TorroZo.Common.Domains;
using TorroZo.Common.Entities;
using TorroZo.Common.Payments;
using TorroZo.Common.Shipping;
using TorroZo.Common.Sites;
using TorroZo.Data.Countries;
using TorroZo.Data.Entities;
using TorroZo.Data.Languages;
using TorroZo.Data.Shippings;

namespace TorroZo.Data.Sites;

public static class OSiteCommand
{
    public static Task<OSite> GetOSiteAsync(long siteId, bool skipCache) => EntityStore.GetAsync<OSite>(siteId);
    public static Task<OSite> CreateSiteAsync(OSite site) => EntityStore.InsertAsync(site);
    public static Task<OSite> UpdateSiteAsync(OSite site) => EntityStore.UpdateAsync(site);

    /// <summary>The site of a sub-domain label or of a custom domain (its own or a domain record's).</summary>
    public static async Task<OSite> GetOSiteByFqdnAsync(string fqdn)
    {
        // The comparison is ordinal and ignores case. A null name never equals a non-null fqdn.
        bool Is(string name) => string.Equals(name, fqdn, StringComparison.OrdinalIgnoreCase);
        // Sites whose sub-domain or default domain matches come first. Otherwise a domain record
        // with a positive SiteId and a matching RootDomainName supplies the site id. With no
        // match, 0 is passed to GetOSiteAsync.
        return (await EntityStore.ListAsync<OSite>(s => Is(s.SubDomainName) || Is(s.DefaultDomainName))).FirstOrDefault()
               ?? await GetOSiteAsync((await EntityStore.ListAsync<DomainName>(d => d.SiteId > 0 && Is(d.RootDomainName)))
                   .FirstOrDefault()?.SiteId ?? 0, false);
    }

    /// <summary>
    /// The status must match exactly. An accountId of zero or less covers every account. Sites are
    /// sorted by name before paging.
    /// </summary>
    public static async Task<OSiteCollection> GetSitesAsync(int pageIndex, int pageSize, long accountId, EntityStatus status) =>
        (await EntityStore.ListAsync<OSite>(s => (accountId <= 0 || s.AccountId == accountId) && s.Status == status))
        .OrderBy(s => s.Name).Page<OSite, OSiteCollection>(pageIndex, pageSize);

    /// <summary>
    /// Reads the site's OSiteSettings field values afresh on each call.
    /// </summary>
    private static Task<EntityFieldValueCollection> SettingsAsync(long siteId) =>
        EntityFieldValueCommand.GetValuesAsync(0, 0, EntityType.OSiteSettings, 0, siteId, null, 0, 0, CustomEntityType.None, null, 0, false);

    /// <summary>The site's stored cache (built at first use), with its settings as they are now.</summary>
    public static async Task<OSiteCache> GetSiteCacheAsync(long siteId)
    {
        // If several cache rows exist, the last one listed is used. The rebuild gets only nulls,
        // so it loads every part itself.
        var cache = (await EntityStore.ListAsync<OSiteCache>(c => c.SiteId == siteId)).LastOrDefault()
                    ?? await RebuildSiteCacheAsync(siteId, null, null, null, null, null, null, false);
        // Settings are replaced even on a cache built just now, so a stored copy never serves old
        // settings.
        if (cache != null) cache.SiteSettings = await SettingsAsync(siteId);
        return cache;
    }

    /// <summary>Builds and stores the site's cache from the parts given; a null part is loaded here. Null for no site.</summary>
    public static async Task<OSiteCache> RebuildSiteCacheAsync(long siteId, OSite site, OSiteNavigationItemCollection navigationItems,
        ShippingMethodCollection shippingMethods, PaymentSolutionCollection paymentSolutions, CountryCollection countries,
        LanguageCollection languages, bool skipCache)
    {
        site ??= await GetOSiteAsync(siteId, skipCache);
        // For an unknown site nothing is stored, and any old cache row stays.
        if (site == null) return null;
        // Parts passed in by the caller are stored as given. BuiltOnUtc records when this bundle
        // was made.
        var cache = new OSiteCache
        {
            SiteId = siteId, Site = site, BuiltOnUtc = DateTime.UtcNow,
            NavigationItems = navigationItems ?? (await EntityStore.ListAsync<OSiteNavigationItem>(i => i.SiteId == siteId && i.Status == EntityStatus.Active))
                .OrderBy(i => i.SortOrder).ToCollection<OSiteNavigationItem, OSiteNavigationItemCollection>(),
            ShippingMethods = shippingMethods ?? await ShippingMethodCommand.GetShippingMethodsAsync(site.AccountId, [EntityStatus.Active], 0, siteId, null),
            PaymentSolutions = paymentSolutions ?? (await EntityStore.ListAsync<PaymentSolution>(p => p.SiteId == siteId && p.Status == EntityStatus.Active))
                .ToCollection<PaymentSolution, PaymentSolutionCollection>(),
            Countries = countries ?? await CountryCommand.GetEnabledCountriesBySiteAsync(siteId),
            Languages = languages ?? await LanguageCommand.GetEnabledLanguagesBySiteAsync(siteId),
            SiteSettings = await SettingsAsync(siteId)
        };
        // Old rows are removed before the insert, so a later GetSiteCacheAsync finds the new row.
        await EntityStore.DeleteManyAsync<OSiteCache>((await EntityStore.ListAsync<OSiteCache>(c => c.SiteId == siteId)).Select(c => c.Id));
        return await EntityStore.InsertAsync(cache);
    }
}
