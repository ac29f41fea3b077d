/*
 * Reads and changes product stock held per inventory location. The listing and log queries check
 * the account Id, then forward to ProductStockCommand. OperateProductStockAsync is the write path,
 * and it runs in this order: it checks the operation log, then checks the caller against the log's
 * user and the product's account. It loads or creates the stock row the log targets and applies a
 * stock-in, a stock-out or an absolute batch update to that row's volume. It rejects a negative
 * result, queues a post-process job for the product, and passes the log and stock to
 * ProductStockCommand.
 */
using OeCore.Caching;
using OeCore.Common.Tools;
using OeCore.Presets;
using TorroZo.Common.Inventory;
using TorroZo.Common.Workflows;
using TorroZo.Core.Products;
using TorroZo.Data;
using TorroZo.Data.Inventory;
using TorroZo.Data.Products;

namespace TorroZo.Core.Inventory;

public static class ProductStockManager
{
    /// <summary>
    /// Returns an empty collection rather than null when pageIndex is negative or accountId is not
    /// positive. productId, productVariantId and inventoryLocationIds are optional filters passed
    /// through unchecked. skipCache is forwarded as is.
    /// </summary>
    public static Task<ProductStockCollection?> GetProductStocksAsync(int           pageIndex, int   pageSize,
                                                                      long          accountId,
                                                                      long          productId       = 0L,
                                                                      long          productVariantId = 0L,
                                                                      long[]?       inventoryLocationIds = null,
                                                                      bool          skipCache            = false)
    {
        if (pageIndex >= 0 && accountId > 0L)
        {
            return ProductStockCommand.GetProductStocksAsync(pageIndex, pageSize, accountId, productId,
                                                             productVariantId, inventoryLocationIds, skipCache);
        }

        return Task.FromResult<ProductStockCollection?>(new ProductStockCollection());
    }

    /// <summary>
    /// Calls ProductStockCommand to create a stock row only when it names a product, an inventory
    /// location and a measure unit. Otherwise the task completes with null, and
    /// OperateProductStockAsync turns that into an exception.
    /// </summary>
    private static Task<ProductStock?> GenerateNewProductStock(ProductStock? stock)
    {
        if (stock?.ProductId > 0L && stock.InventoryLocationId > 0L &&
            stock.StockMeasurementUnitId > 0L)
        {
            return ProductStockCommand.GenerateNewProductStockAsync(stock);
        }

        return Task.FromResult<ProductStock?>(null);
    }

    /// <summary>
    /// Loads one stock row by Id. An Id of 0 or less completes with null without a lookup.
    /// </summary>
    private static Task<ProductStock?> GetProductStock(long stockId)
    {
        if (stockId > 0L)
        {
            return ProductStockCommand.GetProductStockAsync(stockId);
        }

        return Task.FromResult<ProductStock?>(null);
    }


    /// <summary>
    /// Sums EffectiveVolumeInBaseUnit over each stock row the listing returns for the product and
    /// variant, optionally narrowed to one location. With no rows, or an account Id of 0 or less,
    /// the result is 0. For example, with two locations holding 12 and 8, the result is 20 when
    /// inventoryLocationId is 0, or 12 when the first location's Id is passed.
    /// </summary>
    public static async Task<decimal> GetMaxAllowedQuantityInBaseVolumeAsync(long accountId, long productId,
                                                                            long variantId,
                                                                            long inventoryLocationId = 0L)
    {
        // A location Id of 0 or less becomes a null filter, so every location counts. Page index 0
        // and page size 0 go straight to the listing.
        var stock = await GetProductStocksAsync(0, 0, accountId, productId, variantId,
                                              inventoryLocationId > 0 ? new[] { inventoryLocationId } : null);
        return stock?.Count > 0 ? stock.Sum(item => item.EffectiveVolumeInBaseUnit) : 0;
    }


    /// <summary>
    /// Returns null without throwing when an early check fails. That covers a missing product, user
    /// or measure unit Id, a negative volume, a user or account mismatch, a log with neither a
    /// stock Id nor a location Id, and a product that cannot be loaded. Later integrity failures
    /// throw TorroZoException or TorroZoSecurityException instead.
    /// </summary>
    public static async Task<ProductStock?> OperateProductStockAsync(ProductStockOperationLog? operationLog,
                                                                    long requestedByAccountId = 0L,
                                                                    long requestedByUserId    = 0L)
    {
        // A volume of exactly zero is accepted. Negative volumes are rejected, so the arithmetic
        // below moves stock only in the direction the operation type names.
        if (operationLog?.ProductId > 0L &&
            operationLog.CreatedByUserId > 0L &&
            operationLog.Volume >= 0)
        {
            // A requestedByUserId of 0 skips the user check. Any other value must equal the log's
            // CreatedByUserId.
            if (operationLog.CreatedByUserId == requestedByUserId ||
                requestedByUserId              == 0L)
            {
                if (operationLog.MeasureUnitId > 0L)
                {
                    // The log must either point at an existing stock row or name a location where
                    // a new row can be created.
                    if (operationLog.ProductStockId > 0L || operationLog.InventoryLocationId > 0L)
                    {
                        // Passes both the product Id and the variant Id to the lookup.
                        // TotalVariants on the result then decides whether the request had to name
                        // a variant.
                        var product = await ProductManager.GetProductAsync(operationLog.ProductId,
                                                                           operationLog.ProductVariantId);
                        // A product with variants must have its variant named in the log.
                        // Otherwise this throws rather than returning null.
                        if (product?.TotalVariants > 0 && operationLog.ProductVariantId <= 0L)
                        {
                            throw new TorroZoException(
                                                      "Product Variation identified but not specified by the request",
                                                      LogEventIds.General
                                                                 .BusinessLogicCustomErrorId,
                                                      LogEventIds.General
                                                                 .BusinessLogicCustomErrorName);
                        }

                        if (product != null && product.Id > 0L)
                        {
                            // As with the user check, a requestedByAccountId of 0 skips the
                            // ownership test against the product's AccountId.
                            if (product.AccountId == requestedByAccountId || requestedByAccountId == 0L)
                            {
                                // With a stock Id, the existing row is loaded. Without one, an
                                // unsaved row with zero volume is built from the log's product,
                                // variant, location and measure unit.
                                var stock = operationLog.ProductStockId > 0L
                                                ? await GetProductStock(operationLog.ProductStockId)
                                                : new ProductStock()
                                                  {
                                                      Status = EntityStatus.Active,
                                                      Volume = decimal.Zero,
                                                      ProductId = operationLog.ProductId,
                                                      ProductVariantId =
                                                          operationLog.ProductVariantId,
                                                      InventoryLocationId = operationLog
                                                          .InventoryLocationId,
                                                      StockMeasurementUnitId = operationLog
                                                          .MeasureUnitId,
                                                      LastUpdatedOnUtc = DateTime.UtcNow
                                                  };
                                if (operationLog.ProductStockId <= 0L)
                                {
                                    // The row built above sets no Id, so it reaches this branch
                                    // and is created before the operation is applied.
                                    if (stock!.Id <= 0L)
                                    {
                                        // Refuses to stock out of a row that does not exist yet,
                                        // since its starting volume is zero.
                                        if (operationLog.OperationType ==
                                            StockOperationType.StockOut)
                                        {
                                            throw new
                                                TorroZoSecurityException("Cannot [Stock Out] a product with no stock available",
                                                                        LogEventIds.General
                                                                                   .BusinessLogicCustomErrorId,
                                                                        LogEventIds.General
                                                                                   .BusinessLogicCustomErrorName);
                                        }

                                        // This branch requires ProductStockId to be 0 or less, so
                                        // the checks above already ensured a positive
                                        // InventoryLocationId, ProductId and MeasureUnitId. That
                                        // meets all three checks in GenerateNewProductStock, so a
                                        // null or Id-less row here comes from the command.
                                        stock = await GenerateNewProductStock(stock);
                                        if (stock is not { Id: > 0L })
                                        {
                                            throw new
                                                TorroZoSecurityException("Unable to create a stock record for the requested product",
                                                                        LogEventIds.General
                                                                                   .BusinessLogicCustomErrorId,
                                                                        LogEventIds.General
                                                                                   .BusinessLogicCustomErrorName);
                                        }
                                    }

                                    // Writes the new row's Id back into the log, so the log handed
                                    // to the command refers to the stock it changed.
                                    operationLog.ProductStockId = stock.Id;
                                }
                                else
                                {
                                    // The loaded row must carry the requested Id and belong to
                                    // the requested product; a missing row therefore fails here.
                                    if (operationLog.ProductStockId != stock?.Id ||
                                        stock.ProductId             != operationLog.ProductId)
                                    {
                                        throw new
                                            TorroZoSecurityException("Unable to update requested stock",
                                                                    LogEventIds.General
                                                                               .BusinessLogicCustomErrorId,
                                                                    LogEventIds.General
                                                                               .BusinessLogicCustomErrorName);
                                    }
                                }

                                // The operation must use the stock row's own measure unit. A
                                // different unit throws and asks for a new batch, instead of
                                // mixing units in one volume.
                                if (stock.Id <= 0L ||
                                    stock.StockMeasurementUnitId != operationLog.MeasureUnitId)
                                {
                                    throw new
                                        TorroZoSecurityException("Please use same measure unit or create a new batch",
                                                                LogEventIds.General
                                                                           .BusinessLogicCustomErrorId,
                                                                LogEventIds.General
                                                                           .BusinessLogicCustomErrorName);
                                }

                                // StockIn adds the log volume, StockOut subtracts it, and
                                // BatchVolumeUpdate overwrites the volume with it. Any other
                                // operation type leaves the volume unchanged but still goes to the
                                // command. For example, a row at 10 becomes 13 on StockIn 3, 7 on
                                // StockOut 3, or 3 on BatchVolumeUpdate 3.
                                switch (operationLog.OperationType)
                                {
                                case StockOperationType.StockIn:
                                    stock.Volume += operationLog.Volume;
                                    break;
                                case StockOperationType.StockOut:
                                    stock.Volume -= operationLog.Volume;
                                    break;
                                case StockOperationType.BatchVolumeUpdate:
                                    stock.Volume = operationLog.Volume;
                                    break;
                                }

                                // The log volume is never negative, so only StockOut can push the
                                // volume below zero. For example, a row at 5 hit by StockOut 8
                                // would reach -3, and this throws before the command is called.
                                if (stock.Volume < 0)
                                {
                                    throw new
                                        TorroZoSecurityException("Stock running incorrect volume (negative volume detected).",
                                                                LogEventIds.General
                                                                           .BusinessLogicCustomErrorId,
                                                                LogEventIds.General
                                                                           .BusinessLogicCustomErrorName);
                                }

                                // Queues the post-process job, keyed by the product Id, before the
                                // command call below. So the job is already queued even if that
                                // call throws.
                                OeCore.Instance
                                      .QueueJob<ProductStock>(JobQueueType.ProductStockUpdatedPostProcess,
                                                stock.ProductId);
                                // The stock in memory now carries the new volume. The command
                                // receives both the log and the stock, and its result is returned
                                // as is.
                                return await ProductStockCommand.OperateProductStockAsync(operationLog,
                                           stock);
                            }
                        }
                    }
                }
            }
        }

        // Reached only when one of the early checks fails.
        return null;
    }

    /// <summary>
    /// Only the account Id is checked here. Page values, optional filters and default DateTime
    /// bounds are forwarded unchanged, and ProductStockCommand decides what they mean.
    /// </summary>
    public static Task<ProductStockOperationLogCollection?> GetStockOperationLogsAsync(int pageIndex, int pageSize,
                                                                                      long accountId,
                                                                                      long productId           = 0L,
                                                                                      long productVariantId    = 0L,
                                                                                      long inventoryLocationId = 0L,
                                                                                      StockOperationType[]?
                                                                                          operationTypes = null,
                                                                                      DateTime dateFromUtc = default,
                                                                                      DateTime dateToUtc   = default,
                                                                                      long     operatedByUserId = 0L)
    {
        if (accountId > 0L)
        {
            return ProductStockCommand.GetStockOperationLogsAsync(pageIndex, pageSize, accountId,
                                                                  productId, productVariantId,
                                                                  inventoryLocationId, operationTypes,
                                                                  dateFromUtc, dateToUtc,
                                                                  operatedByUserId);
        }

        return Task.FromResult<ProductStockOperationLogCollection?>(new ProductStockOperationLogCollection());
    }
}
