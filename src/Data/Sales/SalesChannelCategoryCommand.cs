/*
 * Stores, reads and lists sales channel categories; a list holds one level of the tree, the direct
 * children of one parent under an account.
 */
using TorroZo.Common.Sales;

namespace TorroZo.Data.Sales;

public static class SalesChannelCategoryCommand
{
    /// <summary>
    /// The parent id is matched exactly and a null status means any; the size parameter comes
    /// before the index here, the reverse of the Page call.
    /// </summary>
    public static async Task<SalesChannelCategoryCollection> GetSalesChannelCategoriesAsync(long accountId, long parentCategoryId, int pageSize, int pageIndex,
        string nameKeywords, EntityStatus? status) =>
        (await EntityStore.ListAsync<SalesChannelCategory>(c => c.AccountId == accountId && c.ParentCategoryId == parentCategoryId &&
            c.Name.MatchesKeywords(nameKeywords) && (status == null || c.Status == status)))
        .Page<SalesChannelCategory, SalesChannelCategoryCollection>(pageIndex, pageSize);

    public static Task<SalesChannelCategory> CreateSalesChannelCategoryAsync(SalesChannelCategory c) => EntityStore.InsertAsync(c);
    public static Task<SalesChannelCategory> GetSalesChannelCategoryAsync(long id) => EntityStore.GetAsync<SalesChannelCategory>(id);
    public static Task<SalesChannelCategory> UpdateSalesChannelCategoryAsync(SalesChannelCategory c) => EntityStore.UpdateAsync(c);
    public static Task<bool> DeleteSalesChannelCategoryAsync(long id) => EntityStore.DeleteAsync<SalesChannelCategory>(id);
}
