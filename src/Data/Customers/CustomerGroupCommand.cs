using TorroZo.Common.Customers;
using TorroZo.Common.Entities;

namespace TorroZo.Data.Customers;

/// <summary>Customer groups are entity categories; a customer holds the ids of its groups.</summary>
public static partial class CustomerGroupCommand
{
    public static async Task<EntityCategoryCollection> GetCustomerGroupsByCustomerIdAsync(long customerId, EntityStatus? status)
    {
        var result = new EntityCategoryCollection();
        foreach (var id in (await EntityStore.GetAsync<Customer>(customerId))?.CustomerGroupIds ?? [])
            if (await EntityStore.GetAsync<EntityCategory>(id) is { } group && (status == null || group.Status == status))
                result.Add(group);
        result.TotalRecordsCount = result.Count;
        return result;
    }
}
