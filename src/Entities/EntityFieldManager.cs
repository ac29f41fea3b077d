/*
 * Validates entity field requests before passing them to the data-layer command classes. When the
 * input fails the checks, it returns an empty collection, null or false instead of calling the
 * command. Every method is static and keeps no state, so calls need no particular order.
 */
using TorroZo.Common.Entities;
using TorroZo.Data.Entities;
using TorroZo.Data.TypeLoad;

namespace TorroZo.Core.Entities;

public class EntityFieldManager
{
    public static Task<EntityFieldCollection> GetFieldsAsync(
            long accountId = 1, int groupPolicyId = 0,
            EntityType entityType = EntityType.NotDefined,
            long groupEntityId = 0,
            EntityFieldType? fieldType = null, long fieldTypeEntitySubTypeId = 0,
            string nameKeywords = null,
            string systemName = null, bool? systemReserved = null,
            long entityIdReferenceId = 0,
            CustomEntityType? customEntityType = null,
            long customEntitySubTypeId = 0,
            bool skipCache = false)
    {
        // The empty collection comes back only when every filter is unset. A field type or custom
        // entity type given with a sub type id of zero or less counts as unset. The default
        // accountId of 1 fails this check, so a call using only defaults still reaches the
        // command.
        if (0 == accountId && 0 == groupPolicyId &&
            (entityType == EntityType.NotDefined && 0 == groupEntityId) &&
            (!fieldType.HasValue || EntityFieldType.NotDefined == fieldType.Value
                                 || fieldTypeEntitySubTypeId <= 0) &&
            nameKeywords.IsNullOrEmpty() && systemName.IsNullOrEmpty() &&
            !systemReserved.HasValue && entityIdReferenceId <= 0 &&
            (!customEntityType.HasValue || CustomEntityType.NotDefined == customEntityType.Value
                                        || customEntitySubTypeId <= 0))
            return Task.FromResult(new EntityFieldCollection());

        return OEntityFieldCommand.GetFieldsAsync(accountId, groupPolicyId,
            entityType, groupEntityId,
            fieldType, fieldTypeEntitySubTypeId,
            nameKeywords, systemName, systemReserved, entityIdReferenceId,
            customEntityType, customEntitySubTypeId, skipCache);
    }


    public static async Task<EntityField> CreateFieldAsync(EntityField newField)
    {
        // Returns null when the field's entity type is not loaded, its group entity type is
        // NotDefined, or its group entity id is negative. A group entity id of zero passes.
        if (!OeCore.TypeLoader.EntityTypeExistsAndLoaded(newField?.EntityType ?? default) ||
            EntityType.NotDefined == newField?.GroupEntityType || 0 > newField?.GroupEntityId)
            return null;
        // A positive custom entity sub type id is accepted only when its custom entity type is
        // defined in the system defaults.
        if (newField.CustomEntitySubTypeId > 0 &&
            !OeCore.TypeLoader.EntitySystemDefaults.CustomEntityTypeDefined(newField.CustomEntityType))
            return null;
        return await OEntityFieldCommand.CreateFieldAsync(newField);
    }


    public static async Task<EntityField> GetFieldAsync(long id, bool skipCache = false)
    {
        return await OEntityFieldCommand.GetFieldAsync(id, skipCache);
    }


    public static async Task<EntityField> UpdateFieldAsync(EntityField field)
    {
        // Rejected only when both ids are zero or less; a positive Id or a positive
        // EntityIdReference alone lets the update through.
        if (0 >= field.Id && 0 >= field.EntityIdReference)
            return null;
        return await OEntityFieldCommand.UpdateEntityFieldAsync(field);
    }


    public static Task<bool> DeleteFieldAsync(long fieldId)
    {
        return fieldId <= 0
            ? Task.FromResult(false)
            : EntityFieldCommand.DeleteFieldAsync(fieldId);
    }


    public static async Task<bool> DeleteEntityFieldAsync(
            long entityFieldId = 0,
            long accountId = 0,
            long entityType = 0,
            long entityGroupEntityId = 0)
    {
        // Only the field id is checked; the account, entity type and group entity id go to the
        // command as given, zero included.
        if (0 >= entityFieldId)
            return false;
        return await OEntityFieldCommand.DeleteEntityFieldAsync(entityFieldId, accountId, entityType,
            entityGroupEntityId);
    }
}
