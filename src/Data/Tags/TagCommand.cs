using TorroZo.Common.Tags;

namespace TorroZo.Data.Tags;

/// <summary>Tags are stored under their own type, each carrying its owner type, owner entity and account.</summary>
public static class TagCommand
{
    /// <summary>Sets the tag's weight: how many stored tags of its type and account carry its name.</summary>
    public static async Task<ITag> PopulateTagAsync(ITag tag, bool popTagWeight)
    {
        if (popTagWeight)
            tag.Weight = await (Task<int>)typeof(TagCommand).GetMethod(nameof(CountNamesakesAsync))!
                .MakeGenericMethod(tag.GetType()).Invoke(null, [tag])!;
        return tag;
    }

    public static async Task<int> CountNamesakesAsync<T>(ITag tag) where T : BaseEntity, ITag =>
        (await EntityStore.ListAsync<T>(t => t.OwnerAccountId == tag.OwnerAccountId && t.Name == tag.Name)).Count;

    /// <summary>The tags of the owner entity, or all those of the owner account when isOwnerId.</summary>
    public static async Task<TC> GetEntityTagsAsync<T, TC>(EntityTagOwnerType tagOwnerType, long ownerEntityId, bool isOwnerId)
        where T : BaseEntity, ITag where TC : BaseEntityCollection<T> =>
        (await EntityStore.ListAsync<T>(t => t.OwnerType == tagOwnerType
            && (isOwnerId ? t.OwnerAccountId : t.OwnerEntityId) == ownerEntityId)).ToCollection<T, TC>();

    /// <summary>Replaces the owner entity's tags with the ones given.</summary>
    public static async Task<TC> UpdateEntityTagsAsync<T, TC>(EntityTagOwnerType ownerType, long ownerEntityId, IEnumerable<T> tags)
        where T : BaseEntity, ITag where TC : BaseEntityCollection<T>
    {
        var old = await GetEntityTagsAsync<T, TC>(ownerType, ownerEntityId, false);
        await EntityStore.DeleteManyAsync<T>(old.Select(t => t.Id));
        foreach (var tag in tags)
        {
            tag.OwnerType = ownerType;
            tag.OwnerEntityId = ownerEntityId;
            await EntityStore.InsertAsync(tag);
        }

        return await GetEntityTagsAsync<T, TC>(ownerType, ownerEntityId, false);
    }
}
