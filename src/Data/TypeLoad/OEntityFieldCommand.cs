/*
 * Queries and stores entity field definitions. In the query, an id of 0 or less, a null or
 * NotDefined enum, or an empty name sets no filter. Updates find the stored row by Id, or by
 * EntityIdReference within the same account, entity type and group when no Id is set. Deletion
 * removes the id only if every non-zero guard also matches, and returns true only when the store's
 * delete result equals 1.
 */
using TorroZo.Common.Entities;

namespace TorroZo.Data.TypeLoad;

/// <summary>Field definitions; a type filter counts only with a positive sub-type id, and any id of 0 means no filter.</summary>
public static class OEntityFieldCommand
{
    /// <summary>
    /// The field type and custom entity type filters work in pairs. Each applies only when its type
    /// is set and its sub-type id is positive, and then both values must match, so a type given
    /// with sub-type 0 matches every field.
    /// </summary>
    public static async Task<EntityFieldCollection> GetFieldsAsync(long accountId, int groupPolicyId, EntityType entityType, long groupEntityId,
        EntityFieldType? fieldType, long fieldTypeEntitySubTypeId, string nameKeywords, string systemName, bool? systemReserved,
        long entityIdReferenceId, CustomEntityType? customEntityType, long customEntitySubTypeId, bool skipCache) =>
        (await EntityStore.ListAsync<EntityField>(f => (accountId <= 0 || f.AccountId == accountId) &&
            (groupPolicyId <= 0 || f.GroupPolicyId == groupPolicyId) &&
            (entityType == EntityType.NotDefined || f.EntityType == entityType) && (groupEntityId <= 0 || f.GroupEntityId == groupEntityId) &&
            (fieldType is null or EntityFieldType.NotDefined || fieldTypeEntitySubTypeId <= 0 ||
             f.FieldType == fieldType && f.FieldTypeEntitySubTypeId == fieldTypeEntitySubTypeId) &&
            f.Name.MatchesKeywords(nameKeywords) && (systemName.IsNullOrEmpty() || f.SystemName == systemName) &&
            (systemReserved == null || f.SystemReserved == systemReserved) &&
            (entityIdReferenceId <= 0 || f.EntityIdReference == entityIdReferenceId) &&
            (customEntityType is null or CustomEntityType.NotDefined || customEntitySubTypeId <= 0 ||
             f.CustomEntityType == customEntityType && f.CustomEntitySubTypeId == customEntitySubTypeId)))
        .ToCollection<EntityField, EntityFieldCollection>();

    public static Task<EntityField> CreateFieldAsync(EntityField field) => EntityStore.InsertAsync(field);
    public static Task<EntityField> GetFieldAsync(long id, bool skipCache) => EntityStore.GetAsync<EntityField>(id);

    /// <summary>Matches on Id, or on EntityIdReference within the field's account, entity type and group when the Id is not set.</summary>
    public static async Task<EntityField> UpdateEntityFieldAsync(EntityField field)
    {
        // An Id of 0 or less means the caller identifies the field by its reference instead.
        if (field.Id <= 0)
        {
            var stored = (await EntityStore.ListAsync<EntityField>(f => f.EntityIdReference == field.EntityIdReference &&
                f.AccountId == field.AccountId && f.EntityType == field.EntityType && f.GroupEntityId == field.GroupEntityId)).FirstOrDefault();
            // No match returns null and nothing is written.
            if (stored == null) return null;
            // The found Id is written onto the passed field, so the update targets that stored
            // row.
            field.Id = stored.Id;
        }

        return await EntityStore.UpdateAsync(field);
    }

    /// <summary>Deletes the field; any other non-zero argument must match it too.</summary>
    public static async Task<bool> DeleteEntityFieldAsync(long id, long accountId, long entityType, long entityGroupEntityId) =>
        await EntityStore.DeleteManyAsync<EntityField>([id], f => (accountId == 0 || f.AccountId == accountId) &&
            (entityType == 0 || (long)f.EntityType == entityType) && (entityGroupEntityId == 0 || f.GroupEntityId == entityGroupEntityId)) == 1;
}
