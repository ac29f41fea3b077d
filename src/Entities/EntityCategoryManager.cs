/*
 * Validates arguments for entity category operations and passes the valid ones to
 * EntityCategoryCommand. When a check fails it returns null, false or an empty collection and
 * makes no command call. Listing goes straight through unchanged. Update and delete first re-read
 * the category by id, so only records that already exist reach the command layer. The association
 * methods require entity types other than None and positive ids before delegating.
 */
using TorroZo.Common;
using TorroZo.Common.Entities;
using TorroZo.Data.Entities;

namespace TorroZo.Core.Entities;

public class EntityCategoryManager
{
    public static async Task<EntityCategoryCollection> GetEntityCategoriesAsync(EntityType entityType,
        long accountId, long entityId = 0, long parentCategoryId = 0,
        int pageSize = 0, int pageIndex = 0, EntityType? ownerEntityType = null,
        string nameKeywords = "", EntityStatus? categoryStatus = null)
        => await EntityCategoryCommand.GetEntityCategoriesAsync(entityType, accountId, entityId,
                parentCategoryId, pageSize, pageIndex, ownerEntityType, nameKeywords,
                categoryStatus);

    /// <summary>
    /// Creates only when the category is non-null, has Id 0 (not yet stored) and has a type other
    /// than None. A null argument makes `?.Id == 0` false, so the result is null.
    /// </summary>
    public static async Task<EntityCategory> CreateEntityCategoryAsync(EntityCategory entityCategory)
        => entityCategory?.Id == 0 && entityCategory?.EntityType != EntityType.None
            ? await EntityCategoryCommand.CreateEntityCategoryAsync(entityCategory)
            : null;

    /// <summary>
    /// A non-positive id returns a completed null task without touching the command layer.
    /// </summary>
    public static Task<EntityCategory> GetEntityCategoryAsync(long categoryId)
        => categoryId > 0
            ? EntityCategoryCommand.GetEntityCategoryAsync(categoryId)
            : Task.FromResult<EntityCategory>(null);

    /// <summary>
    /// Requires a positive Id and AccountId, then loads the stored row. If that lookup returns
    /// null, the lifted comparison `null &gt; 0` is false and the update is skipped. The existence
    /// check and the update are two separate awaits.
    /// </summary>
    public static async Task<EntityCategory> UpdateEntityCategoryAsync(EntityCategory category)
        => category?.Id > 0 && category?.AccountId > 0
            && (await EntityCategoryCommand.GetEntityCategoryAsync(category.Id))?.Id > 0
            ? await EntityCategoryCommand.UpdateEntityCategoryAsync(category)
            : null;

    /// <summary>
    /// The loaded category's Id must equal the requested id, so a missing record returns false
    /// without attempting the delete.
    /// </summary>
    public static async Task<bool> DeleteEntityCategoryAsync(long categoryId)
        => categoryId > 0
           && (await EntityCategoryCommand.GetEntityCategoryAsync(categoryId))?.Id == categoryId
            ? await EntityCategoryCommand.DeleteEntityCategoryAsync(categoryId)
            : false;

    /// <summary>
    /// Both association records need a positive EntityId and must reference the same
    /// EntityCategoryId. For example, owner category 5 with entity category 7 returns false.
    /// </summary>
    public static Task<bool> DeleteEntityCategoryByAssociationAsync(EntityType ownerEntityType,
        EntityCategoryAssociation ownerEntityCategoryAssociation, EntityType entityType,
        EntityCategoryAssociation entityCategoryAssociation,
        bool deleteOwnerEntityCategoryIfNoMoreEntities = false)
        => ownerEntityType != EntityType.None
           && entityType != EntityType.None
           && ownerEntityCategoryAssociation?.EntityId > 0
           && ownerEntityCategoryAssociation?.EntityCategoryId > 0
           && entityCategoryAssociation?.EntityId > 0
           && entityCategoryAssociation?.EntityCategoryId ==
           ownerEntityCategoryAssociation.EntityCategoryId
            ? EntityCategoryCommand.DeleteEntityCategoryByAssociationAsync(ownerEntityType,
                ownerEntityCategoryAssociation,
                entityType,
                entityCategoryAssociation)
            : Task.FromResult(false);

    /// <summary>
    /// A None type or a non-positive owner or entity id yields an empty collection. accountId and
    /// associations are not checked here and are passed on as given.
    /// </summary>
    public static Task<EntityCategoryCollection> UpdateEntityCategoryByAssociationsAsync(long accountId, EntityType ownerEntityType,
        long ownerEntityId, EntityType entityType, long entityId,
        IEnumerable<EntityCategoryAssociation> associations,
        bool deleteOwnerEntityCategoryIfNoMoreEntities = false)
        => ownerEntityType == EntityType.None
           || entityType == EntityType.None
           || ownerEntityId <= 0
           || entityId <= 0
            ? Task.FromResult(new EntityCategoryCollection())
            : EntityCategoryCommand.UpdateEntityCategoryByAssociationsAsync(accountId,
                ownerEntityType,
                ownerEntityId,
                entityType, entityId, associations, deleteOwnerEntityCategoryIfNoMoreEntities);
}
