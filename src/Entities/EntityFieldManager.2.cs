using TorroZo.Common.Entities;
using TorroZo.Data.Entities;

namespace TorroZo.Core.Entities;

/// <summary>
/// Guards for field commands; a field needs a non-empty Name to be created or updated.
/// </summary>
public static class EntityFieldManager
{
    public static Task<EntityField> CreateFieldAsync(EntityField field)
    {
        return field != null && field.Name.IsNotNullOrEmpty()
            ? EntityFieldCommand.CreateFieldAsync(field)
            : Task.FromResult<EntityField>(null);
    }

    public static Task<EntityField> UpdateFieldAsync(EntityField field)
    {
        // Update also requires a positive Id; otherwise null is returned without a write.
        return field != null
               && field.Id > 0
               && field.Name.IsNotNullOrEmpty()
            ? EntityFieldCommand.UpdateFieldAsync(field)
            : Task.FromResult<EntityField>(null);
    }

    public static Task<bool> DeleteFieldAsync(long fieldId)
    {
        return fieldId <= 0
            ? Task.FromResult(false)
            : EntityFieldCommand.DeleteFieldAsync(fieldId);
    }

    /// <summary>
    /// No validation here: all filters, including skipCache, go straight to the command layer.
    /// </summary>
    public static Task<EntityFieldCollection> GetFieldsAsync(int pageIndex, int pageSize, EntityType entityType,
        long accountId = 0, EntityFieldType? entityFieldType = null,
        long fieldGroupId = 0, string fieldAlias = null, string fieldName = null,
        bool? isMandatory = null,
        long fieldEntityId = 0, CustomEntityType? customEntityType = null,
        long customEntityOwnerId = 0, bool skipCache = false)
        => EntityFieldCommand.GetFieldsAsync(pageIndex, pageSize, entityType, accountId,
            entityFieldType,
            fieldGroupId, fieldAlias, fieldName, isMandatory,
            fieldEntityId, customEntityType,
            customEntityOwnerId, skipCache);
}
