/*
 * Reads, creates and deletes links between shipping methods and countries in EntityStore. The
 * create and delete methods find existing links through GetShippingMethodCountriesAsync, so all
 * three use the same matching rule.
 */
using TorroZo.Common.Shipping;

namespace TorroZo.Data.Shippings;

public static class ShippingMethodCountryCommand
{
    /// <summary>
    /// A null query, or an id of zero or less, leaves that side unfiltered. A null query therefore
    /// lists every link.
    /// </summary>
    public static async Task<ShippingMethodCountryCollection> GetShippingMethodCountriesAsync(ShippingMethodCountryQuery query) =>
        (await EntityStore.ListAsync<ShippingMethodCountry>(l => (query == null || query.ShippingMethodId <= 0 || l.ShippingMethodId == query.ShippingMethodId) &&
            (query == null || query.CountryId <= 0 || l.CountryId == query.CountryId))).ToCollection<ShippingMethodCountry, ShippingMethodCountryCollection>();

    /// <summary>Links the method to the country, once: an existing link is returned as it is.</summary>
    public static async Task<ShippingMethodCountry> CreateShippingMethodCountry(ShippingMethodCountry link) =>
        (await GetShippingMethodCountriesAsync(new ShippingMethodCountryQuery { ShippingMethodId = link.ShippingMethodId, CountryId = link.CountryId }))
        .FirstOrDefault() ?? await EntityStore.InsertAsync(link);

    /// <summary>
    /// Returns false without touching the store when either id is not positive. It returns true
    /// only when at least one matching link was deleted.
    /// </summary>
    public static async Task<bool> DeleteShippingMethodCountry(ShippingMethodCountry link) =>
        link.ShippingMethodId > 0 && link.CountryId > 0 && await EntityStore.DeleteManyAsync<ShippingMethodCountry>(
            (await GetShippingMethodCountriesAsync(new ShippingMethodCountryQuery { ShippingMethodId = link.ShippingMethodId, CountryId = link.CountryId })).Select(l => l.Id)) > 0;

    /// <summary>
    /// The deleted count is compared with &gt;= 0. A method with no links still gives true when the
    /// store reports zero deletions.
    /// </summary>
    public static async Task<bool> ClearShippingMethodCountryAsync(long shippingMethodId) =>
        shippingMethodId > 0 && await EntityStore.DeleteManyAsync<ShippingMethodCountry>(
            (await GetShippingMethodCountriesAsync(new ShippingMethodCountryQuery { ShippingMethodId = shippingMethodId })).Select(l => l.Id)) >= 0;
}
