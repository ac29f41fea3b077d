/*
 * Manages picture links for a product or one of its variants; the Pictures helper scopes a call to
 * an exact product and variant id. Creation and SetDefaultPictureAsync clear the scope's existing
 * defaults before marking a new one. Listing and preview order default pictures first, then by
 * SortOrder.
 */
using TorroZo.Common.Products;

namespace TorroZo.Data.Products;

/// <summary>Pictures: links of stored files (FileItem) to a product or one of its variants (0 = the product).</summary>
public static class ProductPictureCommand
{
    /// <summary>
    /// Variant id 0 selects only the product-level pictures, not those of its variants.
    /// </summary>
    private static Task<List<ProductPicture>> Pictures(long productId, long variantId) =>
        EntityStore.ListAsync<ProductPicture>(p => p.ProductId == productId && p.ProductVariantId == variantId);

    /// <summary>
    /// Returns 0 when the scope has no default picture.
    /// </summary>
    public static async Task<long> GetDefaultPictureFileItemIdAsync(long productId, long productVariantId) =>
        (await Pictures(productId, productVariantId)).FirstOrDefault(p => p.IsDefaultPicture)?.FileItemId ?? 0;

    public static async Task<ProductPicture> CreateProductPictureAsync(long productId, long fileItemId, long productVariantId, bool isPublic, bool isDefaultPicture)
    {
        // The product is read to copy its AccountId; an unknown product returns null and stores
        // nothing.
        var product = await EntityStore.GetAsync<Product>(productId);
        if (product == null) return null;
        if (isDefaultPicture) await ClearDefaultAsync(productId, productVariantId);
        // SortOrder is the scope's picture count read before the insert, so with 3 existing
        // pictures the new one gets 3 and sorts last.
        return await EntityStore.InsertAsync(new ProductPicture
        {
            ProductId = productId, ProductVariantId = productVariantId, AccountId = product.AccountId, FileItemId = fileItemId,
            IsPublic = isPublic, IsDefaultPicture = isDefaultPicture, Status = EntityStatus.Active,
            SortOrder = (await Pictures(productId, productVariantId)).Count
        });
    }

    private static async Task ClearDefaultAsync(long productId, long variantId)
    {
        foreach (var picture in (await Pictures(productId, variantId)).Where(p => p.IsDefaultPicture))
        {
            picture.IsDefaultPicture = false;
            await EntityStore.UpdateAsync(picture);
        }
    }

    /// <summary>
    /// Filters of 0 or less are open, so unlike Pictures a variant id of 0 here matches the
    /// pictures of every variant.
    /// </summary>
    public static async Task<ProductPictureCollection> GetProductPicturesAsync(ProductPictureSearchQuery query) =>
        (await EntityStore.ListAsync<ProductPicture>(p => (query.ProductId <= 0 || p.ProductId == query.ProductId) &&
            (query.AssociatedFileItemId <= 0 || p.FileItemId == query.AssociatedFileItemId) &&
            (query.ProductVariantId <= 0 || p.ProductVariantId == query.ProductVariantId)))
        .OrderByDescending(p => p.IsDefaultPicture).ThenBy(p => p.SortOrder).Page<ProductPicture, ProductPictureCollection>(query.PageIndex, query.PageSize);

    /// <summary>The default picture of the variant (or the product), else its first; another variant's when asked and none is found.</summary>
    public static async Task<ProductPicture> GetProductPreviewPictureAsync(long productId, long productVariantId, long excludePictureFileItemId, bool attemptDifferentVariant)
    {
        // All of the product's pictures are read in one list so the fallback can reach another
        // variant or the product itself.
        var pictures = (await EntityStore.ListAsync<ProductPicture>(p => p.ProductId == productId && p.FileItemId != excludePictureFileItemId))
            .OrderByDescending(p => p.IsDefaultPicture).ThenBy(p => p.SortOrder).ToList();
        // If variant 5 has no picture and attemptDifferentVariant is true, the first picture of
        // the whole list is returned, defaults first.
        return pictures.FirstOrDefault(p => p.ProductVariantId == productVariantId) ??
               (attemptDifferentVariant ? pictures.FirstOrDefault() : null);
    }

    public static Task<ProductPicture> UpdateProductPictureAsync(ProductPicture picture) => EntityStore.UpdateAsync(picture);

    /// <summary>Updates every picture, or none when one of them is not stored.</summary>
    public static async Task<ProductPictureCollection> UpdateProductPicturesAsync(ProductPicture[] pictures)
    {
        // Every id is checked before any write, so one missing picture returns null with nothing
        // changed.
        foreach (var picture in pictures)
            if (await EntityStore.GetAsync<ProductPicture>(picture.Id) == null) return null;
        var result = new ProductPictureCollection();
        foreach (var picture in pictures) result.Add(await EntityStore.UpdateAsync(picture));
        // No paging applies, so the total is simply the number of updated items.
        result.TotalRecordsCount = result.Count;
        return result;
    }

    public static async Task<ProductPicture> AssociateProductVariantPicture(long fileItemId, long productId, long variantId, int sortOrder, bool isDefaultPicture)
    {
        // The picture is created as public, then a second write replaces the count-based SortOrder
        // with the caller's.
        var picture = await CreateProductPictureAsync(productId, fileItemId, variantId, true, isDefaultPicture);
        if (picture == null) return null;
        picture.SortOrder = sortOrder;
        return await EntityStore.UpdateAsync(picture);
    }

    /// <summary>
    /// Removes every link of the file within this scope; true when at least one was deleted.
    /// </summary>
    public static async Task<bool> DissociateProductPictureAsync(long fileItemId, long productId, long variantId) =>
        await EntityStore.DeleteManyAsync<ProductPicture>((await Pictures(productId, variantId)).Where(p => p.FileItemId == fileItemId).Select(p => p.Id)) > 0;

    public static async Task<bool> SetDefaultPictureAsync(long productId, long fileItemId, long productVariantId)
    {
        // The file must already be linked in this scope; otherwise false, and no default is
        // cleared.
        var picture = (await Pictures(productId, productVariantId)).FirstOrDefault(p => p.FileItemId == fileItemId);
        if (picture == null) return false;
        // Clearing also unsets this picture if it was the default; it is set again below.
        await ClearDefaultAsync(productId, productVariantId);
        picture.IsDefaultPicture = true;
        return await EntityStore.UpdateAsync(picture) != null;
    }

    /// <summary>
    /// Deletes the file's links for the product and all its variants, not one scope.
    /// </summary>
    public static async Task<bool> DeleteProductPictureAsync(long productId, long fileItemId) =>
        await EntityStore.DeleteManyAsync<ProductPicture>((await EntityStore.ListAsync<ProductPicture>(p => p.ProductId == productId && p.FileItemId == fileItemId))
            .Select(p => p.Id)) > 0;
}
