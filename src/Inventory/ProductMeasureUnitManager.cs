/*
 * Links measure units to products through ProductMeasureUnitCommand. Each link carries a
 * volumeToBaseUnit value and a flag that marks the base unit. Most methods check their Ids and
 * then delegate. Deletion first loads the unit to confirm it exists. Listing with only a product
 * Id, when the product has no units, creates one base unit from the product's
 * DefaultStockMeasureUnitId with volume 1 and returns it.
 */
using OeCore.Caching;
using OeCore.Presets;
using TorroZo.Common.Inventory;
using TorroZo.Common.Products;
using TorroZo.Data.Inventory;
using TorroZo.Data.Products;

namespace TorroZo.Core.Inventory;

public class ProductMeasureUnitManager
{
    /// <summary>
    /// Both Ids must be positive, or the call returns null without reaching the command.
    /// volumeToBaseUnit and isBaseUnit are forwarded unchecked.
    /// </summary>
    public static async Task<ProductMeasureUnit?> CreateUnitAsync(long productId, long unitId,
                                                                  decimal volumeToBaseUnit,
                                                                  bool isBaseUnit = false)
    {
        if (unitId <= 0L || productId <= 0L)
        {
            return null;
        }

        return await ProductMeasureUnitCommand.CreateUnitAsync(productId, unitId, volumeToBaseUnit, isBaseUnit);
    }

    /// <summary>
    /// Applies the same Id checks as CreateUnitAsync, then forwards to
    /// ProductMeasureUnitCommand.UpdateUnitAsync.
    /// </summary>
    public static async Task<ProductMeasureUnit?> UpdateProductMeasureUnit(long    productId,     long unitId,
                                                                           decimal volumeToBaseUnit,
                                                                           bool    isBaseUnit = false)
    {
        if (unitId <= 0L || productId <= 0L)
        {
            return null;
        }

        return await ProductMeasureUnitCommand.UpdateUnitAsync(productId, unitId, volumeToBaseUnit, isBaseUnit);
    }

    /// <summary>
    /// Only the unit Id is checked here. productId is forwarded even when it is 0 or negative.
    /// </summary>
    public static Task<ProductMeasureUnit?> GetUnitAsync(long productId, long unitId)
    {
        if (unitId > 0L)
        {
            return ProductMeasureUnitCommand.GetUnitAsync(productId, unitId);
        }

        return Task.FromResult<ProductMeasureUnit?>(null);
    }

    /// <summary>
    /// Only Active units are requested. Unlike MeasureUnitManager, a non-zero accountId also counts
    /// as a filter and blocks seeding. So only a call that gives productId alone can create the
    /// base unit.
    /// </summary>
    public static async Task<ProductMeasureUnitCollection?> GetUnitsAsync(int pageIndex, int pageSize,
                                                                          long               productId,
                                                                          long   accountId = 0L,
                                                                          long   unitGroupId  = 0L,
                                                                          string? unitName    = null)
    {
        var units = await ProductMeasureUnitCommand.GetUnitsAsync(pageIndex, pageSize, productId,
                                                                  accountId, unitGroupId, unitName,
                                                                  EntityStatus.Active);
        // Any filter, including an account Id, or a page past the last returns the result
        // unchanged, so seeding happens only for an unfiltered lookup of a product with no units.
        if (units?.TotalRecordsCount > 0 || unitGroupId != 0L || unitName.IsNotNullOrEmpty() ||
            accountId != 0L)
        {
            return units;
        }

        if (productId > 0L)
        {
            // Loads the product to read its DefaultStockMeasureUnitId. The loaded Id must match
            // the request before anything is created.
            var product = await ProductCommand.GetProductAsync(productId);
            if (product != null && product.Id == productId)
            {
                // The default stock unit becomes the base unit with volumeToBaseUnit 1, since one
                // base unit equals itself.
                var unit = await ProductMeasureUnitCommand.CreateUnitAsync(productId,
                                                       product.DefaultStockMeasureUnitId,
                                                       1,
                                                       isBaseUnit: true);
                units = new ProductMeasureUnitCollection();
                if (unit != null)
                {
                    units.Add(unit);
                }

                return units;
            }
        }


        // Reached for a productId of 0 or less, or for a product that cannot be loaded.
        return new ProductMeasureUnitCollection();
    }

    public static async Task<bool> DeleteUnitAsync(long productId, long unitId)
    {
        if (unitId > 0L)
        {
            // Loads the product's unit first and deletes only when it exists with the requested
            // Id. Otherwise it returns false without calling delete.
            var unit = await ProductMeasureUnitCommand.GetUnitAsync(productId, unitId);
            if (unit?.Id == unitId)
            {
                return await ProductMeasureUnitCommand.DeleteUnitAsync(productId, unitId);
            }
        }

        return false;
    }

    /// <summary>
    /// Both Ids must be positive. The command's result is returned directly.
    /// </summary>
    public static Task<ProductMeasureUnit?> SwitchBaseMeasureUnit(long productId, long newBaseUnitId)
    {
        if (productId > 0L && newBaseUnitId > 0L)
        {
            return ProductMeasureUnitCommand.SwitchBaseMeasureUnit(productId, newBaseUnitId);
        }

        return Task.FromResult<ProductMeasureUnit?>(null);
    }
}
