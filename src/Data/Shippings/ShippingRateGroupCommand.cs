/*
 * Stores an account's shipping rate groups and lists them sorted by name.
 */
using TorroZo.Common.Shipping;

namespace TorroZo.Data.Shippings;

public static class ShippingRateGroupCommand
{
    public static Task<ShippingRateGroup> CreateShippingRateGroupAsync(ShippingRateGroup group) => EntityStore.InsertAsync(group);
    public static Task<ShippingRateGroup> UpdateShippingRateGroupAsync(ShippingRateGroup group) => EntityStore.UpdateAsync(group);

    /// <summary>The account's groups by name (pageSize 0: all).</summary>
    public static async Task<ShippingRateGroupCollection> GetShippingRateGroupsAsync(int pageIndex, int pageSize, long accountId) =>
        (await EntityStore.ListAsync<ShippingRateGroup>(g => g.AccountId == accountId)).OrderBy(g => g.Name)
        .Page<ShippingRateGroup, ShippingRateGroupCollection>(pageIndex, pageSize);

    /// <summary>
    /// The store deletes the id only where the group's AccountId matches. The result is true only
    /// when exactly one row went, so an unknown id or a group of another account gives false.
    /// </summary>
    public static async Task<bool> DeleteShippingRateGroupAsync(long accountId, long groupId) =>
        await EntityStore.DeleteManyAsync<ShippingRateGroup>([groupId], g => g.AccountId == accountId) == 1;
}
