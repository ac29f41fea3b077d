/*
 * Passes a customer's group lookup straight to the data layer, filtering to active groups unless
 * another status is given.
 */
using TorroZo.Common.Entities;
using TorroZo.Data.Customers;

namespace TorroZo.Core.Customers;

public class CustomerGroupManager
{
    public static async Task<EntityCategoryCollection> GetCustomerGroupsAsync(long customerId,
        EntityStatus? status = EntityStatus.Active)
        => await CustomerGroupCommand.GetCustomerGroupsByCustomerIdAsync(customerId, status);
}
