using TorroZo.Common.Entities;

namespace TorroZo.Data.Customers;

public static class CustomerGroupCommand
{
    /// <summary>The customer groups (categories of customers) the customer is in; a null status is any.</summary>
    public static async Task<EntityCategoryCollection> GetCustomerGroupsByCustomerIdAsync(long customerId, EntityStatus? status) =>
        (await EntityStore.ListAsync<EntityCategory>(c => c.EntityType == EntityType.Customer && c.EntityIds.Contains(customerId) &&
            (status == null || c.Status == status))).ToCollection<EntityCategory, EntityCategoryCollection>();
}
