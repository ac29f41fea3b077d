/*
 * Kinds of stock change recorded in a product's stock log.
 */
namespace TorroZo.Common.Inventory;

public enum StockOperationType
{
    StockIn = 1,
    StockOut = 2,
    BatchVolumeUpdate = 3
}
