using TorroZo.Common;
using TorroZo.Common.Taxes;
using TorroZo.Data.Taxes;

namespace TorroZo.Core.Taxes;

public class TaxCategoryManager
{
	/// <summary>
	/// Get the tax categories of the specified account with pagination.
	/// If empty category collection is returned, it will try to populate a "Default" Category and return it.
	/// </summary>
	/// <param name="accountId"></param>
	/// <param name="pageSize"></param>
	/// <param name="pageIndex"></param>
	public static async Task<TaxCategoryCollection> GetTaxCategoriesAsync(long accountId, long parentCategoryId = 0,
		int pageSize = 0, int pageIndex = 0, string nameKeywords = "",
		EntityStatus? categoryStatus = default(EntityStatus?))
	{
		// Non-positive account ids get an empty collection without reaching the data layer, so no
		// default category is ever created for them.
		if (accountId <= 0) return
			new TaxCategoryCollection();
		var returnData = await TaxCategoryCommand.GetTaxCategoriesAsync(accountId
			, parentCategoryId
			, pageSize
			, pageIndex
			, nameKeywords
			, categoryStatus);
		// A default category is seeded only on an unfiltered first-page request that came back
		// empty or null. Any parent, later page, keyword or non-Ok status filter means an empty
		// result is genuine and is returned as is.
		if (returnData?.Count > 0
			|| parentCategoryId != 0
			|| pageIndex != 0
			|| nameKeywords.IsNotNullOrEmpty()
			|| categoryStatus.HasValue && categoryStatus != EntityStatus.Ok)
		{
			return returnData;
		}

		// The preset name is translated per account, so the default category's name can differ
		// between accounts.
		var preset = new TaxCategory()
		{
			AccountId = accountId,
			Name = await OePresetDataTranslator.TranslateAsync("Default", accountId),
			Status = EntityStatus.Ok
		};
		// Re-query instead of returning the preset so the result carries the same paging and
		// filters. If creation returns null, the original empty or null result is returned.
		if (await CreateTaxCategoryAsync(preset) != null)
		{
			returnData = await TaxCategoryCommand.GetTaxCategoriesAsync(accountId
				, parentCategoryId
				, pageSize
				, pageIndex
				, nameKeywords
				, categoryStatus);
		}

		return
			returnData;
	}
	
	public static async Task<TaxCategory> CreateTaxCategoryAsync(TaxCategory taxCategory)
	{
		// Only unsaved categories (Id 0) are created. A null category or one that already has an
		// Id yields null.
		if (taxCategory == null || taxCategory.Id != 0) return null;
		return await TaxCategoryCommand.CreateTaxCategoryAsync(taxCategory);
	}

	public static Task<TaxCategory> GetTaxCategoryAsync(long categoryId)
	{
		if (categoryId <= 0) return Task.FromResult((TaxCategory)null);
		return TaxCategoryCommand.GetTaxCategoryAsync(categoryId);
	}


	/// <summary>
	/// Update the details of the tax category
	/// </summary>
	/// <param name="category"></param>
	/// <returns></returns>
	public static async Task<TaxCategory> UpdateTaxCategoryAsync(TaxCategory category)
	{
		// Both Id and AccountId must be positive. A null category also yields null here.
		if (!(category?.Id > 0) || !(category?.AccountId > 0)) return null;
		var existing = await TaxCategoryCommand.GetTaxCategoryAsync(category.Id);
		// Updates go through only for a category that still exists in the data layer.
		if (!(existing?.Id > 0)) return null;
		return await TaxCategoryCommand.UpdateTaxCategoryAsync(category);
	}

	/// <summary>
	/// Delete the tax category. 
	/// </summary>
	/// <param name="categoryId"></param>
	/// <returns></returns>
	public static async Task<bool> DeleteTaxCategoryAsync(long categoryId)
	{
		if (categoryId <= 0) return false;
		var existing = await TaxCategoryCommand.GetTaxCategoryAsync(categoryId);
		// This also rejects a lookup that returns null or a record with a different Id.
		if (existing?.Id != categoryId) return false;
		return await TaxCategoryCommand.DeleteTaxCategoryAsync(categoryId);
	}
}
