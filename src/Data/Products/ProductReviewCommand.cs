/*
 * Stores product reviews and stamps the creation time on insert. Lists a product's reviews newest
 * id first, optionally narrowed to a site and channel, where 0 or less means any.
 */
using TorroZo.Common.Products;

namespace TorroZo.Data.Products;

public static class ProductReviewCommand
{
    public static Task<ProductReview> CreateNewReviewAsync(ProductReview review)
    {
        // CreatedOnUtc is always overwritten, so a time set by the caller is not kept.
        review.CreatedOnUtc = DateTime.UtcNow;
        return EntityStore.InsertAsync(review);
    }

    public static Task<ProductReview> UpdateReviewAsync(ProductReview review) => EntityStore.UpdateAsync(review);

    public static async Task<ProductReviewCollection> GetReviewsAsync(long productId, int pageIndex, int pageSize, long siteId, long salesChannelId) =>
        (await EntityStore.ListAsync<ProductReview>(r => r.ProductId == productId && (siteId <= 0 || r.SiteId == siteId) &&
            (salesChannelId <= 0 || r.SalesChannelId == salesChannelId)))
        .OrderByDescending(r => r.Id).Page<ProductReview, ProductReviewCollection>(pageIndex, pageSize);
}
