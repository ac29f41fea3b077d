/*
 * Checks ids on product performance reads and writes, then passes them to the data command; a
 * request that fails the checks gets a completed task holding null.
 */
using TorroZo.Common.Products;
using TorroZo.Data.Products;

namespace TorroZo.Core.Products;

public class ProductPerformanceManager
{
    public static Task<ProductPerformance> UpdatePerformanceAsync(ProductPerformance performance)
    {
        // A record needs a product and at least one of a sales channel or a site; a null record
        // fails every lifted comparison and falls through to null.
        if (performance?.ProductId > 0
            && (performance?.SalesChannelId > 0 || performance?.SiteId > 0))
        {
            return ProductPerformanceCommand.UpdatePerformanceAsync(performance);
        }

        return Task.FromResult(default(ProductPerformance));
    }

    public static Task<ProductPerformance> GetProductPerformanceAsync(long productId, long siteId = 0L,
        long salesChannelId = 0L)
    {
        if (productId <= 0)
            return Task.FromResult(default(ProductPerformance));
        return ProductPerformanceCommand.GetProductPerformanceAsync(productId, siteId, salesChannelId);
    }
}
