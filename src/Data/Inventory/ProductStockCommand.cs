/*
 * Reads, creates and updates an account's product stock rows and their operation logs in
 * EntityStore. Listing filters stock by account, and optionally by product, variant and location,
 * then scales each row's volume to the product's base unit before paging. Updating a stock row
 * stamps the time, and only when the update returns a row does it write a log tagged with the
 * stock's account, id and location. Log queries filter the same way, add operation type, date
 * range and operator filters, and order by descending id.
 */
using TorroZo.Common.Inventory;
using TorroZo.Common.Products;

namespace TorroZo.Data.Inventory;

public static class ProductStockCommand
{
    /// <summary>The account's stock rows, each with its volume in the product's base unit.</summary>
    public static async Task<ProductStockCollection> GetProductStocksAsync(int pageIndex, int pageSize, long accountId, long productId,
        long productVariantId, long[] inventoryLocationIds, bool skipCache)
    {
        // A productId or productVariantId of 0 or less, or a null or empty location array, drops
        // that filter; accountId always applies.
        var stocks = await EntityStore.ListAsync<ProductStock>(s => s.AccountId == accountId && (productId <= 0 || s.ProductId == productId) &&
            (productVariantId <= 0 || s.ProductVariantId == productVariantId) &&
            (inventoryLocationIds == null || inventoryLocationIds.Length == 0 || inventoryLocationIds.Contains(s.InventoryLocationId)));
        // Each row makes its own unit lookup, and a unit that is not found counts as factor 1. For
        // example, a volume of 5 in a unit with VolumeToBaseUnit 12 gives 60, and 5 with no unit
        // found stays 5. The whole filtered list is computed before paging.
        foreach (var stock in stocks)
            stock.EffectiveVolumeInBaseUnit = stock.Volume *
                ((await ProductMeasureUnitCommand.GetUnitAsync(stock.ProductId, stock.StockMeasurementUnitId))?.VolumeToBaseUnit ?? 1);
        return stocks.Page<ProductStock, ProductStockCollection>(pageIndex, pageSize);
    }

    public static async Task<ProductStock> GenerateNewProductStockAsync(ProductStock stock)
    {
        // The stock takes its account from its product. A missing product gives AccountId 0, which
        // a listing for a real account will not match.
        stock.AccountId = (await EntityStore.GetAsync<Product>(stock.ProductId))?.AccountId ?? 0;
        return await EntityStore.InsertAsync(stock);
    }

    public static Task<ProductStock> GetProductStockAsync(long id) => EntityStore.GetAsync<ProductStock>(id);

    /// <summary>Saves the stock's new volume and records the operation.</summary>
    public static async Task<ProductStock> OperateProductStockAsync(ProductStockOperationLog log, ProductStock stock)
    {
        stock.LastUpdatedOnUtc = DateTime.UtcNow;
        var saved = await EntityStore.UpdateAsync(stock);
        // A failed update writes no log, so each log row follows a saved change.
        if (saved == null) return null;
        // Account, stock and location on the log are overwritten from the stock. The log's product
        // and variant, which the log query filters on, must come from the caller.
        log.AccountId = stock.AccountId;
        log.ProductStockId = stock.Id;
        log.InventoryLocationId = stock.InventoryLocationId;
        log.CreatedOnUtc = DateTime.UtcNow;
        await EntityStore.InsertAsync(log);
        return saved;
    }

    /// <summary>
    /// A date bound of default(DateTime) is open, and both bounds are inclusive. The highest Id
    /// comes first.
    /// </summary>
    public static async Task<ProductStockOperationLogCollection> GetStockOperationLogsAsync(int pageIndex, int pageSize, long accountId, long productId,
        long productVariantId, long inventoryLocationId, StockOperationType[] operationTypes, DateTime dateFromUtc, DateTime dateToUtc, long operatedByUserId) =>
        (await EntityStore.ListAsync<ProductStockOperationLog>(l => l.AccountId == accountId && (productId <= 0 || l.ProductId == productId) &&
            (productVariantId <= 0 || l.ProductVariantId == productVariantId) && (inventoryLocationId <= 0 || l.InventoryLocationId == inventoryLocationId) &&
            (operationTypes == null || operationTypes.Length == 0 || operationTypes.Contains(l.OperationType)) &&
            (dateFromUtc == default || l.CreatedOnUtc >= dateFromUtc) && (dateToUtc == default || l.CreatedOnUtc <= dateToUtc) &&
            (operatedByUserId <= 0 || l.CreatedByUserId == operatedByUserId)))
        .OrderByDescending(l => l.Id).Page<ProductStockOperationLog, ProductStockOperationLogCollection>(pageIndex, pageSize);
}
