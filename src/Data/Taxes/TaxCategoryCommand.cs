/*
 * Lists, creates, reads, updates and deletes an account's tax categories through the entity store.
 */
using TorroZo.Common.Taxes;

namespace TorroZo.Data.Taxes;

public static class TaxCategoryCommand
{
    /// <summary>
    /// A parent id of 0 sets no parent filter, so categories at every level are listed, not only
    /// top-level ones. This method takes pageSize before pageIndex, the reverse of the other paged
    /// queries here.
    /// </summary>
    public static async Task<TaxCategoryCollection> GetTaxCategoriesAsync(long accountId, long parentCategoryId,
        int pageSize, int pageIndex, string nameKeywords, EntityStatus? categoryStatus) =>
        (await EntityStore.ListAsync<TaxCategory>(c => c.AccountId == accountId
            && (parentCategoryId == 0 || c.ParentCategoryId == parentCategoryId)
            && (categoryStatus == null || c.Status == categoryStatus) && c.Name.MatchesKeywords(nameKeywords)))
        .Page<TaxCategory, TaxCategoryCollection>(pageIndex, pageSize);

    public static Task<TaxCategory> CreateTaxCategoryAsync(TaxCategory category) => EntityStore.InsertAsync(category);

    public static Task<TaxCategory> GetTaxCategoryAsync(long categoryId) => EntityStore.GetAsync<TaxCategory>(categoryId);

    public static Task<TaxCategory> UpdateTaxCategoryAsync(TaxCategory category) => EntityStore.UpdateAsync(category);

    public static Task<bool> DeleteTaxCategoryAsync(long categoryId) => EntityStore.DeleteAsync<TaxCategory>(categoryId);
}
