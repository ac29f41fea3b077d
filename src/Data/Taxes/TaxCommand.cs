/*
 * Queries an account's tax rates and can widen a category filter to that category's whole subtree;
 * create, update and delete of rates go straight to the entity store.
 */
using TorroZo.Common.Taxes;

namespace TorroZo.Data.Taxes;

public static class TaxCommand
{
    /// <summary>
    /// The account's rates; a 0 or null filter means any. With includeSubCategories the category
    /// filter also takes the categories below it.
    /// </summary>
    public static async Task<TaxRateCollection> GetTaxRatesAsync(int pageIndex, int pageSize, long accountId, long countryId,
        long taxCategoryId, EntityStatus? status, bool? includeSubCategories, bool skipCache)
    {
        // The set holds taxCategoryId even when it is 0, but in that case the rate filter ignores
        // the set.
        var categoryIds = new HashSet<long> { taxCategoryId };
        if (taxCategoryId > 0 && includeSubCategories == true)
        {
            var categories = await EntityStore.ListAsync<TaxCategory>(c => c.AccountId == accountId);
            // Repeats until a pass adds nothing, and Add returns false for ids already present, so
            // cycles also end. With categories 5 → 8 → 12 and filter 5, the list order decides
            // whether 8 and 12 arrive in one pass or two, and a final empty pass stops the loop.
            for (var added = true; added;)
                added = categories.Where(c => categoryIds.Contains(c.ParentCategoryId)).Count(c => categoryIds.Add(c.Id)) > 0;
        }

        return (await EntityStore.ListAsync<TaxRate>(r => r.AccountId == accountId
                && (countryId == 0 || r.CountryId == countryId) && (taxCategoryId == 0 || categoryIds.Contains(r.TaxCategoryId))
                && (status == null || r.Status == status)))
            .Page<TaxRate, TaxRateCollection>(pageIndex, pageSize);
    }

    public static Task<TaxRate> CreateTaxRateAsync(TaxRate rate) => EntityStore.InsertAsync(rate);

    public static Task<TaxRate> UpdateTaxRateAsync(TaxRate rate) => EntityStore.UpdateAsync(rate);

    public static Task<bool> DeleteTaxRateAsync(long rateId) => EntityStore.DeleteAsync<TaxRate>(rateId);
}
