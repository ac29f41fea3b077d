/*
 * Manages EntityCategory rows, whose EntityIds list ties entities to a category; links change by
 * editing that list and storing the category again. The list query filters in memory and orders by
 * SortOrder before paging. UpdateEntityCategoryByAssociationsAsync makes the given associations
 * the whole set of categories holding an entity, and can delete categories that are left empty.
 */
using TorroZo.Common.Entities;

namespace TorroZo.Data.Entities;

public static class EntityCategoryCommand
{
    /// <summary>
    /// Here pageSize comes before pageIndex, the reverse of Page's order. EntityType.None, ids of 0
    /// or less, and a null owner type or status switch off their filters; empty keywords match
    /// every name.
    /// </summary>
    public static async Task<EntityCategoryCollection> GetEntityCategoriesAsync(EntityType entityType, long accountId, long entityId,
        long parentCategoryId, int pageSize, int pageIndex, EntityType? ownerEntityType, string nameKeywords, EntityStatus? status) =>
        (await EntityStore.ListAsync<EntityCategory>(c => (entityType == EntityType.None || c.EntityType == entityType) &&
            (accountId <= 0 || c.AccountId == accountId) && (entityId <= 0 || c.EntityIds.Contains(entityId)) &&
            (parentCategoryId <= 0 || c.ParentCategoryId == parentCategoryId) &&
            (ownerEntityType == null || c.OwnerEntityType == ownerEntityType) &&
            c.Name.MatchesKeywords(nameKeywords) && (status == null || c.Status == status)))
        .OrderBy(c => c.SortOrder).Page<EntityCategory, EntityCategoryCollection>(pageIndex, pageSize);

    public static Task<EntityCategory> CreateEntityCategoryAsync(EntityCategory category) => EntityStore.InsertAsync(category);
    public static Task<EntityCategory> GetEntityCategoryAsync(long id) => EntityStore.GetAsync<EntityCategory>(id);
    public static Task<EntityCategory> UpdateEntityCategoryAsync(EntityCategory category) => EntityStore.UpdateAsync(category);
    public static Task<bool> DeleteEntityCategoryAsync(long id) => EntityStore.DeleteAsync<EntityCategory>(id);

    /// <summary>Unlinks the entity from the category the associations name.</summary>
    public static async Task<bool> DeleteEntityCategoryByAssociationAsync(EntityType ownerEntityType, EntityCategoryAssociation ownerAssociation,
        EntityType entityType, EntityCategoryAssociation entityAssociation)
    {
        // Only the category id of the owner association and the entity id of the entity
        // association are used; the type arguments play no part.
        var category = await GetEntityCategoryAsync(ownerAssociation.EntityCategoryId);
        // Returns false when the category is missing or did not list the entity, so nothing is
        // written in either case.
        if (category == null || !category.EntityIds.Remove(entityAssociation.EntityId)) return false;
        return await EntityStore.UpdateAsync(category) != null;
    }

    /// <summary>Replaces the categories the entity is linked to under the owner; returns the new set.</summary>
    public static async Task<EntityCategoryCollection> UpdateEntityCategoryByAssociationsAsync(long accountId, EntityType ownerEntityType,
        long ownerEntityId, EntityType entityType, long entityId, IEnumerable<EntityCategoryAssociation> associations,
        bool deleteOwnerEntityCategoryIfNoMoreEntities)
    {
        // Null associations give an empty set, which unlinks the entity from every matching
        // category.
        var ids = (associations ?? []).Select(a => a.EntityCategoryId).ToHashSet();
        var result = new EntityCategoryCollection();
        // Takes the account's categories with no owner (0) or the given owner, where each either
        // lists the entity now or is wanted; the type arguments are not part of the match.
        foreach (var category in await EntityStore.ListAsync<EntityCategory>(c => c.AccountId == accountId &&
                     (c.OwnerEntityId == 0 || c.OwnerEntityId == ownerEntityId) && (c.EntityIds.Contains(entityId) || ids.Contains(c.Id))))
        {
            // Removing first and then adding back for wanted categories also collapses any
            // repeated entries of the id into one. E.g. current {1,2} and wanted {2,3}: 1 loses
            // the id, 2 keeps it and 3 gains it.
            category.EntityIds.Remove(entityId);
            if (ids.Contains(category.Id))
            {
                category.EntityIds.Add(entityId);
                result.Add(category);
            }

            // When asked, a category left with no entities is deleted instead of updated, e.g.
            // category 1 above if the entity was its last member.
            if (deleteOwnerEntityCategoryIfNoMoreEntities && category.EntityIds.Count == 0) await DeleteEntityCategoryAsync(category.Id);
            else await EntityStore.UpdateAsync(category);
        }

        // The total counts only the categories found and linked; a wanted id with no matching
        // category is not in the result.
        result.TotalRecordsCount = result.Count;
        return result;
    }
}
