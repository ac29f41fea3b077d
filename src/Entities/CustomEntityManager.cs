/*
 * Guards the listing, creation, update, deletion and lookup of custom entities. Each static method
 * checks its arguments and calls the matching CustomEntityCommand method only when they pass.
 * Rejected input never reaches the command: the method returns a completed task holding null,
 * false or an empty collection.
 */
using OeCore.Caching;
using OeCore.Presets;
using TorroZo.Common.Entities;
using TorroZo.Data.Entities;

namespace TorroZo.Core.Entities;

public class CustomEntityManager
{
    /// <summary>
    /// At least one filter is required. If entityType is null and both Ids are 0 or less, no query
    /// runs and an empty collection comes back. Any single filter is enough, for example ownerId 7
    /// alone. Page values are forwarded unchecked.
    /// </summary>
    public static Task<CustomEntityCollection?> GetCustomEntitiesAsync(int pageIndex, int  pageSize,
                                                                     CustomEntityType? entityType, long accountId, long ownerId)
    {
        if (entityType != null || accountId > 0L || ownerId > 0L)
        {
            return CustomEntityCommand.GetCustomEntitiesAsync(pageIndex, pageSize, entityType,
                                                              accountId, ownerId);
        }

        return Task.FromResult<CustomEntityCollection?>(new CustomEntityCollection());
    }

    public static Task<CustomEntity?> CreateCustomEntityAsync(CustomEntity? entity)
    {
        // A null entity fails here because entity?.AccountId is null, and null > 0 is false.
        // Creation also needs a Name that passes IsNotNullOrEmpty.
        if (entity?.AccountId > 0L && entity?.Name.IsNotNullOrEmpty() == true)
        {
            return CustomEntityCommand.CreateCustomEntityAsync(entity);
        }

        return Task.FromResult<CustomEntity?>(null);
    }

    public static Task<CustomEntity?> UpdateCustomEntityAsync(CustomEntity? entity)
    {
        // Updates add a positive Id to the creation rules, so an entity that has not been saved is
        // rejected with null.
        if (entity != null                     &&
            entity.Id > 0L                     &&
            entity.AccountId > 0L &&
            entity.Name.IsNotNullOrEmpty())
        {
            return CustomEntityCommand.UpdateCustomEntityAsync(entity);
        }

        return Task.FromResult<CustomEntity?>(null);
    }

    public static Task<bool> DeleteCustomEntityAsync(long entityId)
    {
        if (entityId > 0L)
        {
            return CustomEntityCommand.DeleteCustomEntityAsync(entityId);
        }

        return Task.FromResult(false);
    }


    public static Task<CustomEntity?> GetCustomEntityAsync(long entityId)
    {
        if (entityId > 0L)
        {
            return CustomEntityCommand.GetCustomEntityAsync(entityId);
        }

        return Task.FromResult<CustomEntity?>(null);
    }
}
