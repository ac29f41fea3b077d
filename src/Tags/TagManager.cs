using TorroZo.Common;
using TorroZo.Common.Tags;
using TorroZo.Data.Tags;

namespace TorroZo.Core.Tags;

public static class TagManager
{
	/// <summary>
	/// Will populate the tag with the other external data which can be displayed on the UI
	/// </summary>
	/// <param name="tag"></param>
	/// <param name="popTagWeight"></param>
	/// <returns></returns>
	public static Task<ITag> PopulateTagAsync(ITag tag, bool popTagWeight = true)
	{
		// A null tag yields null instead of reaching the data layer.
		if (tag == null) return Task.FromResult((ITag)null);
		return TagCommand.PopulateTagAsync(tag, popTagWeight);
	}
	
	/// <summary>
	/// Get the tags which are associated with the particular entity type / contract.
	/// This allows the common tags to be associated with multiple contract
	/// </summary>
	/// <typeparam name="T"></typeparam>
	/// <typeparam name="TC"></typeparam>
	/// <param name="tagOwnerType"></param>
	/// <param name="ownerEntityId"></param>
	/// <param name="isOwnerId"></param>
	/// <returns></returns>
	public static Task<TC> GetEntityTagsAsync<T, TC>(EntityTagOwnerType tagOwnerType
	, long ownerEntityId
		, bool isOwnerId =false)
		where T : BaseEntity, TorroZo.Common.Tags.ITag
		where TC : BaseEntityCollection<T>

	{
		// The empty result is built with Activator.CreateInstance, so TC needs a public
		// parameterless constructor. Without one, this throws at runtime.
		if (ownerEntityId <= 0) return Task.FromResult(Activator.CreateInstance<TC>());
		return TagCommand.GetEntityTagsAsync<T, TC>(tagOwnerType, ownerEntityId, isOwnerId);
	}


	/// <summary>
	/// Adds the new tags associated with the entity. 
	/// </summary>
	/// <param name="ownerType"></param>
	/// <param name="ownerEntityId"></param>
	/// <param name="tags"></param>
	public static Task<TC> UpdateEntityTagsAsync<T, TC>(EntityTagOwnerType ownerType, long ownerEntityId,
		IEnumerable<T> tags = null)
		where T : BaseEntity, TorroZo.Common.Tags.ITag
		where TC : BaseEntityCollection<T>
	{
		// Zero or negative owner types, non-positive owner ids and a null tag list all skip the
		// update. In those cases an empty collection is returned rather than the stored tags.
		if (ownerType > 0 && ownerEntityId > 0 && tags != null && tags.Count() >= 0)
		{
			return TagCommand.UpdateEntityTagsAsync<T, TC>(ownerType, ownerEntityId, tags);
		}

		// Built the same way as in GetEntityTagsAsync, so the same constructor requirement on TC
		// applies.
		return Task.FromResult(Activator.CreateInstance<TC>());
	}
}
