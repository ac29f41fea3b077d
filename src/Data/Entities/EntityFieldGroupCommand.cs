/*
 * Stores, updates and deletes EntityFieldGroup rows, and lists them filtered in memory, in id
 * order, then paged.
 */
using TorroZo.Common.Entities;

namespace TorroZo.Data.Entities;

public static class EntityFieldGroupCommand
{
    public static Task<EntityFieldGroup> CreateGroupAsync(EntityFieldGroup group) => EntityStore.InsertAsync(group);
    public static Task<EntityFieldGroup> UpdateGroupAsync(EntityFieldGroup group) => EntityStore.UpdateAsync(group);
    public static Task<bool> DeleteGroupAsync(long id) => EntityStore.DeleteAsync<EntityFieldGroup>(id);

    /// <summary>
    /// The entity type must match exactly, with no any-value; ids of 0 or less and a null custom
    /// type leave their filters off.
    /// </summary>
    public static async Task<EntityFieldGroupCollection> GetGroupsAsync(int pageIndex, int pageSize, EntityType entityType, long accountId,
        long entityId, CustomEntityType? customEntityType, long customEntityOwnerId) =>
        (await EntityStore.ListAsync<EntityFieldGroup>(g => g.EntityType == entityType && (accountId <= 0 || g.AccountId == accountId) &&
            (entityId <= 0 || g.EntityId == entityId) && (customEntityType == null || g.CustomEntityType == customEntityType) &&
            (customEntityOwnerId <= 0 || g.CustomEntityOwnerId == customEntityOwnerId)))
        .Page<EntityFieldGroup, EntityFieldGroupCollection>(pageIndex, pageSize);
}
