/*
 * Serves the system country list, seeded once from an embedded CSV, and the countries enabled for
 * each scope. Account, site and sales channel scopes share CountryAssociation rows keyed by scope
 * name and scope id. Shipping methods use ShippingMethodCountry links instead. Every enabled list
 * is drawn from the full system list, so a linked id with no system country drops out. Associating
 * always replaces the scope's whole set and then rereads it.
 */
using TorroZo.Common.Directory;
using TorroZo.Common.Shipping;
using TorroZo.Data.Shippings;

namespace TorroZo.Data.Countries;

/// <summary>Countries of the system, and those enabled per scope; the shipping method scope is its ShippingMethodCountry links.</summary>
public static class CountryCommand
{
    /// <summary>
    /// These strings are stored in CountryAssociation.ScopeType, so changing one leaves rows saved
    /// under the old text unmatched.
    /// </summary>
    private const string Account = "Account", Site = "Site", SalesChannel = "SalesChannel";

    /// <summary>The ISO 3166 countries of countries.csv (numeric code, two-letter code, name), seeded at first use.</summary>
    public static async Task<CountryCollection> GetAllCountriesInSystemAsync() =>
        (await EntityStore.ListOrSeedAsync(() =>
        {
            // The null-forgiving operator only silences the compiler. A missing resource hands
            // null to StreamReader, which throws ArgumentNullException.
            using var csv = new StreamReader(typeof(CountryCommand).Assembly.GetManifestResourceStream("TorroZo.Core.Data.Countries.countries.csv")!);
            // A split limit of 3 keeps any commas of the name in the third field, so "a,b,c, d"
            // gives the name "c, d". A line with fewer than three fields throws on indexing.
            return csv.ReadToEnd().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split(',', 3))
                .Select(f => new Country { NumericIsoCode = f[0], TwoLetterIsoCode = f[1], Name = f[2], Status = EntityStatus.Active }).ToList();
        })).OrderBy(c => c.Name).ToCollection<Country, CountryCollection>();

    private static async Task<CountryCollection> CountriesAsync(IEnumerable<long> ids)
    {
        // The ids become a set, so duplicate ids still yield each country once, and in the system
        // list's name order.
        var set = ids.ToHashSet();
        return (await GetAllCountriesInSystemAsync()).Where(c => set.Contains(c.Id)).ToCollection<Country, CountryCollection>();
    }

    /// <summary>
    /// A scope with no rows, or an unknown scope name, yields an empty collection.
    /// </summary>
    private static async Task<CountryCollection> EnabledAsync(string scope, long scopeId) =>
        await CountriesAsync((await EntityStore.ListAsync<CountryAssociation>(a => a.ScopeType == scope && a.ScopeId == scopeId)).Select(a => a.CountryId));

    private static async Task<CountryCollection> AssociateAsync(string scope, long scopeId, long[] countryIds)
    {
        // The scope's existing rows are all deleted before inserting, so the new list fully
        // replaces the old one. A null or empty countryIds clears the scope.
        await EntityStore.DeleteManyAsync<CountryAssociation>(
            (await EntityStore.ListAsync<CountryAssociation>(a => a.ScopeType == scope && a.ScopeId == scopeId)).Select(a => a.Id));
        // Distinct stops the same country id from being linked twice to one scope.
        foreach (var id in (countryIds ?? []).Distinct())
            await EntityStore.InsertAsync(new CountryAssociation { ScopeType = scope, ScopeId = scopeId, CountryId = id });
        return await EnabledAsync(scope, scopeId);
    }

    public static Task<CountryCollection> GetEnabledCountriesBySalesChannelAsync(long salesChannelId) => EnabledAsync(SalesChannel, salesChannelId);
    public static Task<CountryCollection> GetEnabledCountriesBySiteAsync(long siteId) => EnabledAsync(Site, siteId);
    public static Task<CountryCollection> GetEnabledCountriesByAccountAsync(long accountId, bool skipCache = false) => EnabledAsync(Account, accountId);

    /// <summary>
    /// The shipping method's link rows supply the ids, and these are then filtered through the
    /// system list like the other scopes.
    /// </summary>
    public static async Task<CountryCollection> GetEnabledCountriesByShippingMethodAsync(long shippingMethodId) =>
        await CountriesAsync((await ShippingMethodCountryCommand.GetShippingMethodCountriesAsync(
            new ShippingMethodCountryQuery { ShippingMethodId = shippingMethodId })).Select(l => l.CountryId));

    public static Task<CountryCollection> AssociateCountryToAccountAsync(long accountId, long[] countryIds) => AssociateAsync(Account, accountId, countryIds);
    public static Task<CountryCollection> AssociateCountryToSiteAsync(long siteId, long[] countryIds) => AssociateAsync(Site, siteId, countryIds);
    public static Task<CountryCollection> AssociateCountryToSalesChannelAsync(long salesChannelId, long[] countryIds) =>
        AssociateAsync(SalesChannel, salesChannelId, countryIds);

    public static async Task<CountryCollection> AssociateCountryToShippingMethodAsync(long shippingMethodId, long[] countryIds)
    {
        // All existing links of the method are cleared first, so the given ids replace the
        // previous set.
        await ShippingMethodCountryCommand.ClearShippingMethodCountryAsync(shippingMethodId);
        // Ids are inserted as given. The reread below still lists each country once, because it
        // filters the system list by a set.
        foreach (var id in countryIds ?? [])
            await ShippingMethodCountryCommand.CreateShippingMethodCountry(new ShippingMethodCountry { ShippingMethodId = shippingMethodId, CountryId = id });
        return await GetEnabledCountriesByShippingMethodAsync(shippingMethodId);
    }
}
