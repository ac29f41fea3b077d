/*
 * Keeps one performance record per product, site and sales channel. The update looks up that
 * record and inserts a new one or overwrites it, so repeated updates replace the figures rather
 * than add to them.
 */
using TorroZo.Common.Products;

namespace TorroZo.Data.Products;

public static class ProductPerformanceCommand
{
    /// <summary>Stores the figures of the product on the site and channel, replacing earlier ones.</summary>
    public static async Task<ProductPerformance> UpdatePerformanceAsync(ProductPerformance performance)
    {
        var stored = await GetProductPerformanceAsync(performance.ProductId, performance.SiteId, performance.SalesChannelId);
        // Copying the stored id onto the incoming object makes the update overwrite that record;
        // with no stored record the id is 0 and an insert follows.
        performance.Id = stored?.Id ?? 0;
        performance.UpdatedOnUtc = DateTime.UtcNow;
        return stored == null ? await EntityStore.InsertAsync(performance) : await EntityStore.UpdateAsync(performance);
    }

    public static async Task<ProductPerformance> GetProductPerformanceAsync(long productId, long siteId, long salesChannelId) =>
        (await EntityStore.ListAsync<ProductPerformance>(p => p.ProductId == productId && p.SiteId == siteId && p.SalesChannelId == salesChannelId))
        .FirstOrDefault();
}
