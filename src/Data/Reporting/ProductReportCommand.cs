/*
 * Builds product reports for an account: its non-deleted products in sort order, and one feed row
 * per product of one status with price and availability.
 */
using TorroZo.Common.Products;
using TorroZo.Common.Reporting;

namespace TorroZo.Data.Reporting;

public static class ProductReportCommand
{
    /// <summary>
    /// Equal SortOrder values are ordered by Id, so ties always come out in the same order.
    /// </summary>
    public static async Task<ProductSortingOrderReport> GetProductSortingReportAsync(long accountId) => new()
    {
        AccountId = accountId,
        Items = (await EntityStore.ListAsync<Product>(p => p.AccountId == accountId && p.Status != EntityStatus.Deleted))
            .OrderBy(p => p.SortOrder).ThenBy(p => p.Id).Select(p => new ProductSortingOrderReportItem { ProductId = p.Id, Name = p.Name, SortOrder = p.SortOrder }).ToList()
    };

    /// <summary>One row a product of the account (Active ones unless a status is asked) with its current price.</summary>
    public static async Task<IEnumerable<ProductGeneralFeedRow>> GetProductFeedGeneralReportAsync(ProductGeneralFeedQuery query)
    {
        var rows = new List<ProductGeneralFeedRow>();
        foreach (var p in await EntityStore.ListAsync<Product>(p => p.AccountId == query.AccountId && p.Status == (query.Status ?? EntityStatus.Active)))
        {
            // One extra product read per row, for the current unit price and the out-of-stock
            // flag.
            var product = await Products.ProductCommand.GetProductAsync(p.Id);
            // Without a current unit price, price and currency are 0; availability follows only
            // ForceOutOfStock.
            rows.Add(new ProductGeneralFeedRow
            {
                Id = p.Id, Title = p.Name, Sku = p.Sku, Price = product.CurrentUnitPrice?.UnitPrice ?? 0, CurrencyId = product.CurrentUnitPrice?.CurrencyId ?? 0,
                Availability = product.ForceOutOfStock ? "out of stock" : "in stock"
            });
        }

        return rows;
    }
}
