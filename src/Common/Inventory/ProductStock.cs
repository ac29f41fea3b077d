/*
 * Stock of a product or variant at one location: volume in its stock unit, effective base-unit
 * volume, and last update time.
 */
namespace TorroZo.Common.Inventory;

public class ProductStock : BaseEntity
{
    public long AccountId { get; set; }
    public long ProductId { get; set; }
    public long ProductVariantId { get; set; }
    public long InventoryLocationId { get; set; }
    public long StockMeasurementUnitId { get; set; }
    public decimal Volume { get; set; }
    public decimal EffectiveVolumeInBaseUnit { get; set; }
    public DateTime LastUpdatedOnUtc { get; set; }
}
