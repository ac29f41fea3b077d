/*
 * Stores EntityFieldValue rows one at a time through EntityStore and lists them with optional
 * filters. The batch save picks insert or update for each value by its Id, and the returned
 * collection holds only the values whose save succeeded.
 */
using TorroZo.Common.Entities;

namespace TorroZo.Data.Entities;

public static class EntityFieldValueCommand
{
    public static Task<EntityFieldValue> CreateValueAsync(EntityFieldValue value) => EntityStore.InsertAsync(value);
    public static Task<EntityFieldValue> UpdateValueAsync(EntityFieldValue value) => EntityStore.UpdateAsync(value);
    public static Task<bool> DeleteValueAsync(long id) => EntityStore.DeleteAsync<EntityFieldValue>(id);

    /// <summary>
    /// EntityType.None and EntityType.Any both mean any type, and CustomEntityType.None means any
    /// custom type; the field alias is compared case-sensitively, and ids of 0 or less or a null
    /// flag leave their filters off.
    /// </summary>
    public static async Task<EntityFieldValueCollection> GetValuesAsync(int pageIndex, int pageSize, EntityType entityType, long accountId,
        long entityId, string entityFieldAlias, long entityFieldId, long entityFieldGroupId, CustomEntityType customEntityType,
        bool? isFieldDefinitionValue, long customEntityId, bool skipCache) =>
        (await EntityStore.ListAsync<EntityFieldValue>(v => (entityType is EntityType.None or EntityType.Any || v.EntityType == entityType) &&
            (accountId <= 0 || v.AccountId == accountId) && (entityId <= 0 || v.EntityId == entityId) &&
            (entityFieldAlias.IsNullOrEmpty() || v.EntityFieldAlias == entityFieldAlias) &&
            (entityFieldId <= 0 || v.EntityFieldId == entityFieldId) && (entityFieldGroupId <= 0 || v.EntityFieldGroupId == entityFieldGroupId) &&
            (customEntityType == CustomEntityType.None || v.CustomEntityType == customEntityType) &&
            (isFieldDefinitionValue == null || v.IsFieldDefinitionValue == isFieldDefinitionValue) &&
            (customEntityId <= 0 || v.CustomEntityId == customEntityId)))
        .Page<EntityFieldValue, EntityFieldValueCollection>(pageIndex, pageSize);

    /// <summary>Inserts the values without an Id and updates the others; new Ids are written back into the instances.</summary>
    public static async Task<EntityFieldValueCollection> UpdateOrCreateValuesAsync(EntityFieldValueCollection values)
    {
        var result = new EntityFieldValueCollection();
        // Each value is saved in its own call; an update that finds no stored row returns null and
        // is left out, so the result can be shorter than the input.
        foreach (var value in values)
        {
            var saved = value.Id > 0 ? await EntityStore.UpdateAsync(value) : await EntityStore.InsertAsync(value);
            if (saved != null) result.Add(saved);
        }

        // The total is the count saved, e.g. three values with one failed update give 2.
        result.TotalRecordsCount = result.Count;
        return result;
    }
}
