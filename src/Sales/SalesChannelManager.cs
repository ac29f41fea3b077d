/*
 * Checks sales channel and channel category requests before handing them to SalesChannelCommand
 * and SalesChannelCategoryCommand, and answers invalid input with null, false or an empty
 * collection instead of calling the data layer. The two list methods also seed data: when an
 * account's plain lookup comes back empty, they create a default InternetRetail channel or a
 * translated "Default" category and return that. Category update and delete read the stored row
 * first, so only existing categories reach the command.
 */
using TorroZo.Common.Sales;
using TorroZo.Data.Sales;

namespace TorroZo.Core.Sales;

public static class SalesChannelManager
{
	public static Task<SalesChannel> CreateNewSalesChannelAsync(SalesChannel channel)
	{
		// Creation needs a positive AccountId and a non-empty Name; a null channel fails the first
		// test through the null-conditional comparison.
		return ((channel?.AccountId > 0) && StringExtensions.IsNotNullOrEmpty(channel.Name)) ?
			SalesChannelCommand.CreateNewSalesChannelAsync(channel) : Task.FromResult((SalesChannel)null);
	}

	public static Task<SalesChannel> UpdateSalesChannelAsync(SalesChannel channel)
	{
		// Update adds a positive Id to the create rules, so a channel that was never saved returns
		// null.
		return ((channel != null) && (channel.Id > 0) &&
		        (channel?.AccountId > 0) && StringExtensions.IsNotNullOrEmpty(channel.Name))
			? SalesChannelCommand.UpdateSalesChannelAsync(channel)
			: Task.FromResult((SalesChannel)null);
	}

	public static Task<SalesChannel> GetSalesChannelAsync(long salesChannelId)
	{
		return (salesChannelId <= 0) ? Task.FromResult((SalesChannel)null) :
			SalesChannelCommand.GetSalesChannelAsync(salesChannelId);
	}

	public static async Task<SalesChannelCollection> GetSalesChannelsAsync(SalesChannelSearchFilter filter)
	{
		var channels = await SalesChannelCommand.GetSalesChannelsAsync(filter);
		if (channels?.Count > 0) return channels;
		// Seeding happens only for a first-page, uncategorised, keyword-free query of active or
		// any-status channels restricted to exactly InternetRetail for a known account; a filtered
		// search that finds nothing gets an empty collection.
		if (filter.PageIndex <= 0 && filter.PageIndex <= 0 && filter.AccountId > 0 && filter.ChannelCategoryId == 0 &&
		    StringExtensions.IsNullOrEmpty(filter.NameKeywords) &&
		    (!filter.Status.HasValue || filter.Status == EntityStatus.Active) && filter.ChannelTypes.Length == 1 &&
		    filter.ChannelTypes[0] == SalesChannelType.InternetRetail)
		{
			var defaultChannel = await SalesChannelCommand.CreateDefaultSalesChannelAsync(filter.AccountId,
				SalesChannelType.InternetRetail);
			// If the default channel comes back without a positive Id, control falls through and
			// the method still returns an empty, non-null collection.
			if (defaultChannel?.Id > 0)
				return new SalesChannelCollection
				{
					defaultChannel
				};
		}
		return new SalesChannelCollection();
	}
	
	public static async Task<SalesChannelCategoryCollection> GetSalesChannelCategoriesAsync(long accountId,
		long parentCategoryId = 0, int pageSize = 0, int pageIndex = 0, string nameKeywords = "", EntityStatus? categoryStatus = null)
	{
		if(accountId <= 0) return new SalesChannelCategoryCollection();
		var result = await SalesChannelCategoryCommand.GetSalesChannelCategoriesAsync(accountId,
			parentCategoryId, pageSize, pageIndex, nameKeywords, categoryStatus);
		// Any non-empty result is returned as is, and so is the result of any query that is
		// nested, past the first page, keyword-filtered or asking for a non-active status, even
		// when that result is null or empty.
		if ((result?.Count ?? 0) > 0 || parentCategoryId != 0 || pageIndex != 0 ||
		    StringExtensions.IsNotNullOrEmpty(nameKeywords) || (categoryStatus.HasValue  && categoryStatus != EntityStatus.Active))
			return result;
		// Create a default category when nothing found at this level and we are not searching
		if (await CreateSalesChannelCategoryAsync(new SalesChannelCategory
		    {
			    AccountId = accountId,
			    Name = (await OePresetDataTranslator.TranslateAsync("Default", accountId)),
			    Status = EntityStatus.Active
		    }) is not null)
			result = await SalesChannelCategoryCommand.GetSalesChannelCategoriesAsync(accountId,
				parentCategoryId, pageSize, pageIndex, nameKeywords, categoryStatus);
		return result;
	}

	public static async Task<SalesChannelCategory> CreateSalesChannelCategoryAsync(SalesChannelCategory salesChannelCategory)
	{
		// A non-zero Id means the category already exists, so only new categories are passed on.
		if (salesChannelCategory is null || salesChannelCategory.Id != 0) return null;

		return await SalesChannelCategoryCommand.CreateSalesChannelCategoryAsync(salesChannelCategory);

	}

	public static Task<SalesChannelCategory> GetSalesChannelCategoryAsync(long categoryId)
	{
		return (categoryId <= 0) ? Task.FromResult((SalesChannelCategory)null) :
			SalesChannelCategoryCommand.GetSalesChannelCategoryAsync(categoryId);
	}

	public static async Task<SalesChannelCategory> UpdateSalesChannelCategoryAsync(SalesChannelCategory category)
	{
		if (!(category?.Id > 0) || !(category?.AccountId > 0))
			return null;
		// Reading the stored category first turns an update of a missing Id into null instead of a
		// command call.
		var dbCate = await SalesChannelCategoryCommand.GetSalesChannelCategoryAsync(category.Id);
		if (!(dbCate?.Id > 0)) return null;
		return await SalesChannelCategoryCommand.UpdateSalesChannelCategoryAsync(category);
	}

	public static async Task<bool> DeleteSalesChannelCategoryAsync(long categoryId)
	{
		if (categoryId <= 0) return false;
		var dbCate = await SalesChannelCategoryCommand.GetSalesChannelCategoryAsync(categoryId);
		// The delete goes ahead only when the stored row is read back with the same Id; otherwise
		// false is returned.
		if ((dbCate?.Id > 0) && (dbCate.Id == categoryId))
			return await SalesChannelCategoryCommand.DeleteSalesChannelCategoryAsync(categoryId);
		return false;
	}
}
