/*
 * Lists the links between shipping methods and address locations, filtered by method and by
 * location.
 */
using TorroZo.Common.Shipping;

namespace TorroZo.Data.Shippings;

public static class ShippingMethodLocationCommand
{
    /// <summary>
    /// A null query, or an id of zero or less, leaves that side unfiltered. For example,
    /// ShippingMethodId 4 with AddressLocationId 0 lists every location of method 4.
    /// </summary>
    public static async Task<ShippingMethodLocationCollection> GetShippingMethodLocationsAsync(ShippingMethodLocationQuery query) =>
        (await EntityStore.ListAsync<ShippingMethodLocation>(l => (query == null || query.ShippingMethodId <= 0 || l.ShippingMethodId == query.ShippingMethodId) &&
            (query == null || query.AddressLocationId <= 0 || l.AddressLocationId == query.AddressLocationId))).ToCollection<ShippingMethodLocation, ShippingMethodLocationCollection>();
}
