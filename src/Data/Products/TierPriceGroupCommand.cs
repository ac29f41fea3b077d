/*
 * Reads and writes tier price groups through the entity store; listing returns one account's
 * groups of one exact status.
 */
using TorroZo.Common.Products;

namespace TorroZo.Data.Products;

public static class TierPriceGroupCommand
{
    public static async Task<TierPriceGroupCollection> GetGroupsByAccountAsync(long accountId, EntityStatus status) =>
        (await EntityStore.ListAsync<TierPriceGroup>(g => g.AccountId == accountId && g.Status == status)).ToCollection<TierPriceGroup, TierPriceGroupCollection>();

    public static Task<TierPriceGroup> CreateGroupAsync(TierPriceGroup group)
    {
        // A group created with Undefined status is stored as Active; any other status is kept as
        // given.
        if (group.Status == EntityStatus.Undefined) group.Status = EntityStatus.Active;
        return EntityStore.InsertAsync(group);
    }
    public static Task<TierPriceGroup> UpdateGroupAsync(TierPriceGroup group) => EntityStore.UpdateAsync(group);
    public static Task<TierPriceGroup> GetGroupAsync(long id) => EntityStore.GetAsync<TierPriceGroup>(id);
    public static Task<bool> DeleteGroupAsync(long id) => EntityStore.DeleteAsync<TierPriceGroup>(id);
}
