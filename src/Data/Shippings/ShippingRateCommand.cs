/*
 * Stores shipping rates and lists them, restricted to the methods of one account and then paged.
 */
using TorroZo.Common.Shipping;

namespace TorroZo.Data.Shippings;

public static class ShippingRateCommand
{
    public static Task<ShippingRate> CreateShippingRateAsync(ShippingRate rate) => EntityStore.InsertAsync(rate);
    public static Task<ShippingRate> UpdateShippingRateAsync(ShippingRate rate) => EntityStore.UpdateAsync(rate);
    /// <summary>
    /// The result is the store's own outcome for that id.
    /// </summary>
    public static Task<bool> DeleteShippingRateAsync(long id) => EntityStore.DeleteAsync<ShippingRate>(id);

    /// <summary>The rates of the account's methods, by method, statuses (none: any) and group; criteria never null.</summary>
    public static async Task<ShippingRateCollection> GetShippingRatesAsync(int pageIndex, int pageSize, long accountId, long shippingMethodId,
        EntityStatus[] statuses, long shippingRateGroupId, bool skipCache)
    {
        // Collects the ids of the account's methods into a set. A rate whose method belongs to
        // another account is never returned, even when shippingMethodId names that method.
        var methods = (await EntityStore.ListAsync<ShippingMethod>(m => m.AccountId == accountId)).Select(m => m.Id).ToHashSet();
        // Null or empty statuses mean any status. A method or group id of zero or less leaves that
        // filter open.
        var rates = await EntityStore.ListAsync<ShippingRate>(r => methods.Contains(r.ShippingMethodId) &&
            (shippingMethodId <= 0 || r.ShippingMethodId == shippingMethodId) && (!(statuses?.Length > 0) || statuses.Contains(r.Status)) &&
            (shippingRateGroupId <= 0 || r.ShippingRateGroupId == shippingRateGroupId));
        rates.ForEach(r => r.ShippingRateCriteria ??= new ShippingRateCriteria());
        return rates.Page<ShippingRate, ShippingRateCollection>(pageIndex, pageSize);
    }
}
