/*
 * Checks product review writes and reads before passing them to the data command; invalid requests
 * get null, or an empty collection for reads.
 */
using TorroZo.Common.Products;
using TorroZo.Data.Products;

namespace TorroZo.Core.Products;

public static class ProductReviewManager
{
    public static Task<ProductReview> CreateNewReviewAsync(ProductReview review)
    {
        // A review needs a product, a reviewing user and at least one star; a null review fails
        // every lifted check and gets null.
        if (review?.ProductId > 0 && review?.ReviewedByUserId > 0 && review?.Stars > 0)
        {
            return ProductReviewCommand.CreateNewReviewAsync(review);
        }

        return Task.FromResult(default(ProductReview));
    }

    public static Task<ProductReview> UpdateReviewAsync(ProductReview review)
    {
        if (review?.ProductId > 0
            && review.ReviewedByUserId > 0
            && review.Stars > 0)
        {
            return ProductReviewCommand.UpdateReviewAsync(review);
        }

        return Task.FromResult(default(ProductReview));
    }

    public static Task<ProductReviewCollection> GetReviewsAsync(long productId, int pageIndex = 0,
        int pageSize = 0, long siteId = 0L, long salesChannelId = 0L)
    {
        // Page index, page size, site and channel pass through unchecked, including their 0
        // defaults.
        if (productId <= 0) return Task.FromResult(new ProductReviewCollection());
        return ProductReviewCommand.GetReviewsAsync(productId, pageIndex, pageSize, siteId, salesChannelId);
    }
}
