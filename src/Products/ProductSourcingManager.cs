/*
 * Passes product sourcing queries and imports straight to the data command with no checks of its
 * own, so null or empty filters reach the command as given.
 */
using TorroZo.Common.Products;
using TorroZo.Data.Products;

namespace TorroZo.Core.Products;

public class ProductSourcingManager
{
    public static async Task<ProductCollection> GetProductsAsync(ProductQuery filter)
    {
        return await ProductSourcingCommand.GetProductsAsync(filter);
    }

    public static async Task<Product> GetProductAsync(long productId)
    {
        return await ProductSourcingCommand.GetProductAsync(productId);
    }

    public static async Task<ProductVariantCollection> GetProductVariantsAsync(ProductVariantQuery filter)
    {
        return await ProductSourcingCommand.GetProductVariantsAsync(filter);
    }

    /// <summary>
    /// The command's boolean result is returned as is; no failure handling happens here.
    /// </summary>
    public static async Task<bool> ImportProductAsync(ProductSourcingImportParam param)
    {
        return await ProductSourcingCommand.ImportProductAsync(param);
    }
}
