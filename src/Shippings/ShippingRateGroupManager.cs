/*
 * Checks shipping rate group requests and passes them to ShippingRateGroupCommand; a failed check
 * returns null, an empty collection or false with no data call. Create and update need a positive
 * account and a non-empty name. Listing needs a non-negative page index and size and a positive
 * account. Deletion needs positive account and group ids.
 */
#region

using System.Threading.Tasks;
using TorroZo.Common.Shipping;
using TorroZo.Data.Shippings;

#endregion

namespace TorroZo.Core.Shippings;

public static class ShippingRateGroupManager
{

    public static Task<ShippingRateGroup> CreateShippingRateGroupAsync(ShippingRateGroup group)
    {
        // With a null group, the null-conditional gives null, and comparing it to true rejects the
        // request.
        if (group?.AccountId > 0 && group?.Name.IsNotNullOrEmpty() == true)
        {
            return ShippingRateGroupCommand.CreateShippingRateGroupAsync(group);
        }

        return Task.FromResult<ShippingRateGroup>(null);
    }

    public static Task<ShippingRateGroupCollection> GetShippingRateGroupsAsync(int pageIndex,
        int pageSize,
        long accountId)
    {
        // A page size of zero passes this check and is forwarded as is.
        if (pageIndex >= 0 && pageSize >= 0 && accountId > 0)
        {
            return ShippingRateGroupCommand.GetShippingRateGroupsAsync(pageIndex, pageSize, accountId);
        }

        return Task.FromResult(new ShippingRateGroupCollection());
    }

    public static Task<bool> DeleteShippingRateGroupAsync(long accountId,
        long shippingRateGroupId)
    {
        if (accountId > 0 &&
            shippingRateGroupId > 0)
        {
            return ShippingRateGroupCommand.DeleteShippingRateGroupAsync(accountId, shippingRateGroupId);
        }

        return Task.FromResult(false);
    }

    public static Task<ShippingRateGroup> UpdateShippingRateGroupAsync(ShippingRateGroup group)
    {
        // Only the account and name are checked here; the group's own Id is not.
        if (group?.AccountId > 0 && group.Name.IsNotNullOrEmpty())
        {
            return ShippingRateGroupCommand.UpdateShippingRateGroupAsync(group);
        }

        return Task.FromResult<ShippingRateGroup>(null);
    }
}
