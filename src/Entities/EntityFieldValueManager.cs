/*
 * Checks entity field values before passing them to EntityFieldValueCommand. Invalid input gets a
 * completed null, false or empty-collection task instead of a command call. Reads go straight
 * through, with skipCache handed on to the command's lookup.
 */
using TorroZo.Common.Entities;
using TorroZo.Data.Entities;

namespace TorroZo.Core.Entities;

public static class EntityFieldValueManager
{
    public static Task<EntityFieldValue> CreateValueAsync(EntityFieldValue fieldValue)
    {
        // Only a positive EntityFieldId is required; a null value makes the lifted comparison
        // false.
        return fieldValue?.EntityFieldId > 0
            ? EntityFieldValueCommand.CreateValueAsync(fieldValue)
            : Task.FromResult<EntityFieldValue>(null);
    }

    public static Task<EntityFieldValue> UpdateValueAsync(EntityFieldValue fieldValue)
    {
        // An update needs both its own Id and its EntityFieldId to be positive.
        return fieldValue != null
               && fieldValue.Id > 0
               && fieldValue.EntityFieldId > 0
            ? EntityFieldValueCommand.UpdateValueAsync(fieldValue)
            : Task.FromResult<EntityFieldValue>(null);
    }

    /// <summary>
    /// No validation happens here; every filter and paging value reaches the command unchanged.
    /// </summary>
    public static async Task<EntityFieldValueCollection> GetValuesAsync(int pageIndex, int pageSize, EntityType entityType,
        long accountId = 0, long entityId = 0, string entityFieldAlias = null, long entityFieldId = 0,
        long entityFieldGroupId = 0,
        CustomEntityType customEntityType = CustomEntityType.None,
        bool? isFieldDefinitionValue = null,
        long customEntityId = 0, bool skipCache = false)
        => await EntityFieldValueCommand.GetValuesAsync(pageIndex, pageSize, entityType, accountId,
            entityId,
            entityFieldAlias, entityFieldId,
            entityFieldGroupId, customEntityType, isFieldDefinitionValue, customEntityId, skipCache);

    public static Task<bool> DeleteValueAsync(long valueId)
    {
        return valueId <= 0
            ? Task.FromResult(false)
            : EntityFieldValueCommand.DeleteValueAsync(valueId);
    }

    /// <summary>
    /// The batch is accepted only if it is non-empty and every item has a positive EntityFieldId.
    /// For example, three values with one EntityFieldId of 0 give 2 != 3, so nothing is saved and
    /// an empty collection comes back. A valid batch goes to UpdateOrCreateValuesAsync.
    /// </summary>
    public static Task<EntityFieldValueCollection> UpdateValuesAsync(EntityFieldValueCollection values)
        => values?.Count > 0
           && values.Count(v => v.EntityFieldId > 0) == values.Count
            ? EntityFieldValueCommand.UpdateOrCreateValuesAsync(values)
            : Task.FromResult(new EntityFieldValueCollection());
}
