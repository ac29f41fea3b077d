/*
 * Checks tier price group arguments and forwards them to TierPriceGroupCommand, returning null or
 * false when they fail. Delete and update first load the group by id and go ahead only when it
 * comes back with that same id.
 */
using TorroZo.Common.Products;
using TorroZo.Data.Products;

namespace TorroZo.Core.Products;

public class TierPriceGroupManager
{
    public static Task<TierPriceGroupCollection> GetGroupsByAccountAsync(long accountId)
    {
        // Only Active groups are requested; a non-positive account id yields a null result rather
        // than an empty collection.
        if (accountId > 0)
        {
            return TorroZo.Data.Products.TierPriceGroupCommand.GetGroupsByAccountAsync(accountId,
                EntityStatus.Active);
        }

        return Task.FromResult<TierPriceGroupCollection>(null);
    }
    
    public static async Task<TierPriceGroup> CreateGroupAsync(TierPriceGroup priceGroup)
    {
        // A group needs a positive AccountId and a non-empty Name to be created.
        if (priceGroup?.AccountId > 0 && priceGroup?.Name.IsNotNullOrEmpty() == true)
        {
            return await TierPriceGroupCommand.CreateGroupAsync(priceGroup);
        }

        return null;
    }

    public static async Task<bool> DeleteGroupAsync(long groupId)
    {
        if (groupId > 0)
        {
            // A missing group and a non-positive id both give false, the same as a failed delete.
            TierPriceGroup tierPriceGroup =
                await TierPriceGroupCommand.GetGroupAsync(groupId);
            //make sure that the tier price group actually exists before sending for deletion
            if (tierPriceGroup?.Id == groupId)
            {
                return await TierPriceGroupCommand.DeleteGroupAsync(groupId);
            }
        }

        return false;
    }

    public static async Task<TierPriceGroup> UpdateGroupAsync(TierPriceGroup priceGroup)
    {
        // Update adds a positive Id to the create rules before the existence check.
        if (priceGroup?.Id > 0 && priceGroup?.AccountId > 0 && priceGroup?.Name.IsNotNullOrEmpty() == true)
        {
            // check that the ID exists before sending it for update
            if ((await TierPriceGroupCommand.GetGroupAsync(priceGroup.Id))?.Id == priceGroup.Id)
            {
                return await TierPriceGroupCommand.UpdateGroupAsync(priceGroup);
            }
        }

        return null;
    }
}
