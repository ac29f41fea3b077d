/*
 * Category storage. Create, read, update and delete pass straight to EntityStore. The list returns
 * the children of one parent category within an account, matched by name keywords and an optional
 * status. It sorts them by SortOrder before paging.
 */
using TorroZo.Common.Products;

namespace TorroZo.Data.Products;

public static class ProductCategoryCommand
{
    /// <summary>
    /// The parameters take pageSize before pageIndex, while Page receives them as (pageIndex,
    /// pageSize); the parent id is always matched exactly.
    /// </summary>
    public static async Task<ProductCategoryCollection> GetProductCategoriesAsync(long accountId, long parentCategoryId, int pageSize, int pageIndex,
        string nameKeywords, EntityStatus? categoryStatus) =>
        (await EntityStore.ListAsync<ProductCategory>(c => c.AccountId == accountId && c.ParentCategoryId == parentCategoryId &&
            c.Name.MatchesKeywords(nameKeywords) && (categoryStatus == null || c.Status == categoryStatus)))
        .OrderBy(c => c.SortOrder).Page<ProductCategory, ProductCategoryCollection>(pageIndex, pageSize);

    public static Task<ProductCategory> CreateProductCategoryAsync(ProductCategory category) => EntityStore.InsertAsync(category);
    public static Task<ProductCategory> UpdateProductCategoryAsync(ProductCategory category) => EntityStore.UpdateAsync(category);
    public static Task<ProductCategory> GetProductCategoryAsync(long id) => EntityStore.GetAsync<ProductCategory>(id);
    public static Task<bool> DeleteProductCategoryAsync(long id) => EntityStore.DeleteAsync<ProductCategory>(id);
}
