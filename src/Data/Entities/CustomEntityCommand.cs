/*
 * Lists, stores, reads and deletes CustomEntity rows through EntityStore. The list filters in
 * memory, with a null type and ids of 0 or less each leaving that filter off, and then pages in id
 * order.
 */
using TorroZo.Common.Entities;

namespace TorroZo.Data.Entities;

public static class CustomEntityCommand
{
    public static async Task<CustomEntityCollection> GetCustomEntitiesAsync(int pageIndex, int pageSize, CustomEntityType? type, long accountId, long ownerId) =>
        (await EntityStore.ListAsync<CustomEntity>(e => (type == null || e.CustomEntityType == type) &&
            (accountId <= 0 || e.AccountId == accountId) && (ownerId <= 0 || e.OwnerId == ownerId)))
        .Page<CustomEntity, CustomEntityCollection>(pageIndex, pageSize);

    public static Task<CustomEntity> CreateCustomEntityAsync(CustomEntity entity) => EntityStore.InsertAsync(entity);
    public static Task<CustomEntity> UpdateCustomEntityAsync(CustomEntity entity) => EntityStore.UpdateAsync(entity);
    public static Task<CustomEntity> GetCustomEntityAsync(long id) => EntityStore.GetAsync<CustomEntity>(id);
    /// <summary>
    /// Removes the row outright rather than marking a status; returns false when no row had the id.
    /// </summary>
    public static Task<bool> DeleteCustomEntityAsync(long id) => EntityStore.DeleteAsync<CustomEntity>(id);
}
