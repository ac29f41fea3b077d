/*
 * Validates arguments and passes product category reads and writes to ProductCategoryCommand.
 * Rejected input gets an empty collection, null or false rather than an exception. Listing may
 * seed a translated "Default Category" through CreateProductCategoryAsync when an account's first
 * unfiltered page comes back empty. Update and delete first reload the category by id and go ahead
 * only if it is found.
 */
using TorroZo.Common.Products;
using TorroZo.Data.Products;

namespace TorroZo.Core.Products;

public class ProductCategoryManager
{
    #region Product Category Managment

    public static async Task<ProductCategoryCollection> GetProductCategoriesAsync(
        long accountId,
        long parentCategoryId = 0,
        int pageSize = 0,
        int pageIndex = 0,
        string nameKeywords = "",
        EntityStatus? categoryStatus = null
    )
    {
        if (accountId <= 0)
            return new ProductCategoryCollection();
        var categories = await ProductCategoryCommand.GetProductCategoriesAsync(
            accountId,
            parentCategoryId,
            pageSize,
            pageIndex,
            nameKeywords,
            categoryStatus
        );

        // Seeding happens only for an unfiltered top-level first page: parent 0, page 0, no
        // keywords, and status unset or Active. A search for "shoe" that finds nothing returns its
        // empty or null result unchanged, as does a failed creation.
        if (categories?.Count is 0 or null && parentCategoryId is 0 && pageIndex is 0 &&
            nameKeywords.IsNullOrEmpty() && (!categoryStatus.HasValue || categoryStatus == EntityStatus.Active))
        {
            var category = new ProductCategory
            {
                AccountId = accountId,
                Name = await OePresetDataTranslator.TranslateAsync("Default Category", accountId),
                Status = EntityStatus.Active
            };
            var newCategory = await CreateProductCategoryAsync(category);
            if (newCategory is not null)
            {
                return new ProductCategoryCollection { newCategory };
            }
        }

        return categories;
    }

    // Create a new product category

    public static async Task<ProductCategory> CreateProductCategoryAsync(ProductCategory productCategory)
    {
        // Only an Id of 0 counts as new; a null argument gives a null Id, which is not 0, so it
        // also returns null.
        if (productCategory?.Id is not 0)
            return null;
        return await ProductCategoryCommand.CreateProductCategoryAsync(productCategory);
    }

    public static Task<ProductCategory> GetProductCategoryAsync(long categoryId) => categoryId <= 0
        ? Task.FromResult<ProductCategory>(null)
        : ProductCategoryCommand.GetProductCategoryAsync(categoryId);


    public static async Task<ProductCategory> UpdateProductCategoryAsync(ProductCategory category)
    {
        // Both a positive Id and a positive AccountId are required before the store is touched.
        if (category?.Id > 0 && category?.AccountId > 0)
        {
            var currentCategory = await ProductCategoryCommand.GetProductCategoryAsync(category.Id);
            if (currentCategory?.Id > 0)
            {
                return await ProductCategoryCommand.UpdateProductCategoryAsync(category);
            }

            return null;
        }

        return null;
    }


    // Delete the product category
    // Returns true if the product category is successfully deleted
    // Returns false if the product category is not found for the given ID

    public static async Task<bool> DeleteProductCategoryAsync(long categoryId)
    {
        if (categoryId > 0)
        {
            var existingCat = await ProductCategoryCommand.GetProductCategoryAsync(categoryId);
            // Deletion goes ahead only when the reloaded record's Id matches the requested one.
            if (existingCat?.Id == categoryId)
            {
                return await ProductCategoryCommand.DeleteProductCategoryAsync(categoryId);
            }
        }

        return false;
    }

    #endregion
}
