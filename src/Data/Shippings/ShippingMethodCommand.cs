/*
 * Manages shipping methods and their links to sites, sales channels, countries and address
 * locations, and works out which methods apply where. GetShippingMethodsAsync keeps only methods
 * linked to each scope given. GetEligibleShippingMethodsAsync lets a method with no links of a
 * kind serve any value of that kind, and narrows the result by postcode through geocoded address
 * locations. Both list through MethodsAsync; the Associate methods replace one scope's links and
 * return the methods linked to it afterwards.
 */
using TorroZo.Common.Addresses;
using TorroZo.Common.Shipping;
using TorroZo.Data.Addresses;
using TorroZo.Data.Countries;
using TorroZo.Restme.GoogleUtils;
using TorroZo.Restme.GoogleUtils.Models;

namespace TorroZo.Data.Shippings;

/// <summary>Shipping methods and the scopes they are linked to: sites, sales channels, countries, address locations.</summary>
public static class ShippingMethodCommand
{
    public static Task<ShippingMethod> CreateShippingMethodAsync(ShippingMethod method) => EntityStore.InsertAsync(method);
    public static Task<ShippingMethod> GetShippingMethodAsync(long id) => EntityStore.GetAsync<ShippingMethod>(id);
    public static Task<ShippingMethod> UpdateShippingMethodAsync(ShippingMethod method) => EntityStore.UpdateAsync(method);
    public static Task<bool> DeleteShippingMethodAsync(long id) => EntityStore.DeleteAsync<ShippingMethod>(id);

    private static async Task<HashSet<long>> SiteMethodsAsync(long siteId) =>
        (await EntityStore.ListAsync<ShippingMethodSite>(l => l.SiteId == siteId)).Select(l => l.ShippingMethodId).ToHashSet();
    private static async Task<HashSet<long>> CountryMethodsAsync(long countryId) =>
        (await EntityStore.ListAsync<ShippingMethodCountry>(l => l.CountryId == countryId)).Select(l => l.ShippingMethodId).ToHashSet();
    private static async Task<HashSet<long>> LocationMethodsAsync(IEnumerable<long> locationIds)
    {
        // Made a set once, so the input is not enumerated again for each link tested.
        var ids = locationIds.ToHashSet();
        return (await EntityStore.ListAsync<ShippingMethodLocation>(l => ids.Contains(l.AddressLocationId))).Select(l => l.ShippingMethodId).ToHashSet();
    }

    /// <summary>
    /// Every method list passes through here: the account's methods that pass the extra test,
    /// ordered by name.
    /// </summary>
    private static async Task<ShippingMethodCollection> MethodsAsync(long accountId, Func<ShippingMethod, bool> where) =>
        (await EntityStore.ListAsync<ShippingMethod>(m => m.AccountId == accountId && where(m))).OrderBy(m => m.Name)
        .ToCollection<ShippingMethod, ShippingMethodCollection>();

    /// <summary>The account's methods of the statuses (none: any), linked to the country, the site and any of the locations given.</summary>
    public static async Task<ShippingMethodCollection> GetShippingMethodsAsync(long accountId, EntityStatus[] statuses, long countryId,
        long siteId, List<AddressLocation> locations, bool skipCache = false)
    {
        // A scope id of 0 or less gives null and turns that scope off; a positive id drops methods
        // with no link to it.
        var byCountry = countryId > 0 ? await CountryMethodsAsync(countryId) : null;
        var bySite = siteId > 0 ? await SiteMethodsAsync(siteId) : null;
        // Null or empty locations do not filter; otherwise a link to any one of them suffices.
        var byLocation = locations?.Count > 0 ? await LocationMethodsAsync(locations.Select(l => l.Id)) : null;
        return await MethodsAsync(accountId, m => (!(statuses?.Length > 0) || statuses.Contains(m.Status)) &&
            (byCountry == null || byCountry.Contains(m.Id)) && (bySite == null || bySite.Contains(m.Id)) &&
            (byLocation == null || byLocation.Contains(m.Id)));
    }

    /// <summary>
    /// The stored locations of every level where geocoding places the postcode, as ShippingMethodManager places it: with
    /// the country's name appended, then alone when that names no place. None when geocoding fails.
    /// </summary>
    private static async Task<HashSet<long>> PostcodeLocationsAsync(string postcode, long countryId)
    {
        // Any failure here is logged and gives an empty set, so the caller then keeps only methods
        // without location links.
        try
        {
            var country = (await CountryCommand.GetAllCountriesInSystemAsync()).FirstOrDefault(c => c.Id == countryId);
            var geo = await GeocodingUtils.GetGeoAddressAsync(OeCore.Instance.GoogleMapApiKey, postcode.Trim() + ", " + country?.Name);
            // Positions stand for levels: 0 country, 1 region or state, 2 county or province, 3
            // town or city; a null address gives four nulls and so no lookups.
            string[] Names(GeoAddress a) => [a?.CountryFullName, a?.RegionStateFullName, a?.CountyProvinceFullName, a?.TownCityFullName];
            // Retried without the country only when the first result exists but names no level; a
            // null result is not retried.
            if (geo != null && Names(geo).All(n => n.IsNullOrEmpty()))
                geo = await GeocodingUtils.GetGeoAddressAsync(OeCore.Instance.GoogleMapApiKey, postcode.Trim());
            var ids = new HashSet<long>();
            // Each named level is searched within the system country's name, or the geocoded one
            // if none; the last argument is true only for the town or city level.
            foreach (var (name, level) in Names(geo).Select((name, level) => (name, level)).Where(n => n.name.IsNotNullOrEmpty()))
                if (await AddressLocationCommand.FindAddressLocationAsync(name, country?.Name ?? geo.CountryFullName, level, level == 3) is { } found)
                    ids.Add(found.Id);
            return ids;
        }
        catch (Exception e)
        {
            OeCore.LogWarning($"Failed placing postcode [{postcode}] of country [{countryId}]: {e.Message}", e);
            return [];
        }
    }

    /// <summary>
    /// The account's Active methods that serve the country, site, sales channel and postcode given: a method with no links
    /// of a kind is not limited by it.
    /// </summary>
    public static async Task<ShippingMethodCollection> GetEligibleShippingMethodsAsync(string postcode, long accountId, long countryId,
        long siteId, long salesChannelId)
    {
        // All links of the three kinds are loaded once, for every account, and tested in memory
        // for each method.
        var countryLinks = await EntityStore.ListAsync<ShippingMethodCountry>();
        var siteLinks = await EntityStore.ListAsync<ShippingMethodSite>();
        var channelLinks = await EntityStore.ListAsync<ShippingMethodSalesChannel>();
        // E.g. a method linked to countries 1 and 2 serves country 2 but not 3, and with no site
        // links it serves any site.
        bool Serves<T>(List<T> links, Func<T, long> method, Func<T, long> scope, long scopeId, long methodId) =>
            scopeId <= 0 || !links.Any(l => method(l) == methodId) || links.Any(l => method(l) == methodId && scope(l) == scopeId);
        var methods = await MethodsAsync(accountId, m => m.Status == EntityStatus.Active &&
            Serves(countryLinks, l => l.ShippingMethodId, l => l.CountryId, countryId, m.Id) &&
            Serves(siteLinks, l => l.ShippingMethodId, l => l.SiteId, siteId, m.Id) &&
            Serves(channelLinks, l => l.ShippingMethodId, l => l.SalesChannelId, salesChannelId, m.Id));
        var locationLinks = await EntityStore.ListAsync<ShippingMethodLocation>(l => methods.Any(m => m.Id == l.ShippingMethodId));
        // No postcode, or no location links among these methods, skips geocoding.
        if (postcode.IsNullOrEmpty() || locationLinks.Count == 0) return methods;
        var places = await PostcodeLocationsAsync(postcode, countryId);
        // A method with location links stays only if one of them is among the postcode's places; a
        // method without them always stays.
        return methods.Where(m => locationLinks.All(l => l.ShippingMethodId != m.Id) ||
            locationLinks.Any(l => l.ShippingMethodId == m.Id && places.Contains(l.AddressLocationId))).ToCollection<ShippingMethod, ShippingMethodCollection>();
    }

    /// <summary>Replaces the links of one scope with the methods given (null: none) and returns the scope's methods.</summary>
    private static async Task<ShippingMethodCollection> AssociateAsync<T>(long accountId, Func<T, bool> ofScope, Func<long, T> link,
        Func<T, long> method, long[] ids) where T : BaseEntity
    {
        var links = await EntityStore.ListAsync(ofScope);
        // Maps every method id to its account, for the ownership test and to drop ids of methods
        // that do not exist.
        var owners = (await EntityStore.ListAsync<ShippingMethod>()).ToDictionary(m => m.Id, m => m.AccountId);
        // An account of 0 or less counts every method as owned; otherwise links of other accounts'
        // methods in this scope are left alone.
        bool Owned(long id) => accountId <= 0 || owners.GetValueOrDefault(id) == accountId;
        // All owned links are deleted before the inserts, so the ids become the whole owned set;
        // null ids just remove them.
        await EntityStore.DeleteManyAsync<T>(links.Where(l => Owned(method(l))).Select(l => l.Id));
        // Duplicates are inserted once; unknown or not-owned ids are skipped.
        foreach (var id in (ids ?? []).Distinct().Where(owners.ContainsKey).Where(Owned))
            await EntityStore.InsertAsync(link(id));
        // Read back after the changes, so the result also holds other accounts' methods still
        // linked here, and it is not sorted by name.
        var linked = (await EntityStore.ListAsync(ofScope)).Select(method).ToHashSet();
        return (await EntityStore.ListAsync<ShippingMethod>(m => linked.Contains(m.Id))).ToCollection<ShippingMethod, ShippingMethodCollection>();
    }

    /// <summary>
    /// Account 0: every link of the site is replaced, whatever account owns the method.
    /// </summary>
    public static Task<ShippingMethodCollection> AssociateShippingMethodsToSiteAsync(long siteId, long[] ids) =>
        AssociateAsync<ShippingMethodSite>(0, l => l.SiteId == siteId, id => new ShippingMethodSite { SiteId = siteId, ShippingMethodId = id },
            l => l.ShippingMethodId, ids);

    public static Task<ShippingMethodCollection> AssociateShippingMethodsToSalesChannelAsync(long salesChannelId, long[] ids) =>
        AssociateAsync<ShippingMethodSalesChannel>(0, l => l.SalesChannelId == salesChannelId,
            id => new ShippingMethodSalesChannel { SalesChannelId = salesChannelId, ShippingMethodId = id }, l => l.ShippingMethodId, ids);

    /// <summary>
    /// Only the given account's links for the country are replaced.
    /// </summary>
    public static Task<ShippingMethodCollection> AssociateShippingMethodsToCountryAsync(long accountId, long countryId, long[] ids) =>
        AssociateAsync<ShippingMethodCountry>(accountId, l => l.CountryId == countryId,
            id => new ShippingMethodCountry { CountryId = countryId, ShippingMethodId = id }, l => l.ShippingMethodId, ids);

    public static Task<ShippingMethodCollection> AssociateShippingMethodsToAddressLocationAsync(long accountId, long locationId, long[] ids) =>
        AssociateAsync<ShippingMethodLocation>(accountId, l => l.AddressLocationId == locationId,
            id => new ShippingMethodLocation { AddressLocationId = locationId, ShippingMethodId = id }, l => l.ShippingMethodId, ids);
}
