/*
 * Checks entity field groups before create, update, delete and paged listing, then hands them to
 * EntityFieldGroupCommand. A failed check returns a completed task holding null, false or an empty
 * collection.
 */
using TorroZo.Common.Entities;
using TorroZo.Data.Entities;

namespace TorroZo.Core.Entities;

public class EntityFieldGroupManager
{
    public static Task<EntityFieldGroup> CreateGroupAsync(EntityFieldGroup fieldGroup)
    {
        // A group needs a non-empty Name to be created; its Id is not checked.
        return fieldGroup != null && fieldGroup.Name.IsNotNullOrEmpty()
            ? EntityFieldGroupCommand.CreateGroupAsync(fieldGroup)
            : Task.FromResult<EntityFieldGroup>(null);
    }

    public static Task<EntityFieldGroup> UpdateGroupAsync(EntityFieldGroup fieldGroup)
    {
        // An update needs a positive Id as well as a non-empty Name.
        return fieldGroup != null && fieldGroup.Id > 0
                                  && (fieldGroup != null &&
                                      fieldGroup.Name.IsNotNullOrEmpty())
            ? EntityFieldGroupCommand.UpdateGroupAsync(fieldGroup)
            : Task.FromResult<EntityFieldGroup>(null);
    }

    public static Task<bool> DeleteGroupAsync(long groupId)
    {
        return groupId > 0
            ? EntityFieldGroupCommand.DeleteGroupAsync(groupId)
            : Task.FromResult(false);
    }

    public static Task<EntityFieldGroupCollection>
        GetGroupsAsync(int pageIndex, int pageSize, EntityType entityType, long accountId,
            long entityId, CustomEntityType? customEntityType = null,
            long customEntityOwnerId = 0)
    {
        // EntityType.None returns an empty collection. All other arguments, including the paging
        // values, are forwarded unchecked.
        return entityType != EntityType.None
            ? EntityFieldGroupCommand.GetGroupsAsync(pageIndex, pageSize, entityType, accountId,
                entityId, customEntityType, customEntityOwnerId)
            : Task.FromResult(new EntityFieldGroupCollection());
    }
}
