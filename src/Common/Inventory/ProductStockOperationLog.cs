/*
 * One logged stock change: which stock row, location, unit and user, the volume, the kind of
 * change from StockOperationType, a note and when it happened in UTC.
 */
namespace TorroZo.Common.Inventory;

public class ProductStockOperationLog : BaseEntity
{
    public long AccountId { get; set; }
    public long ProductId { get; set; }
    public long ProductVariantId { get; set; }
    public long ProductStockId { get; set; }
    public long InventoryLocationId { get; set; }
    public long MeasureUnitId { get; set; }
    public long CreatedByUserId { get; set; }
    public decimal Volume { get; set; }
    public StockOperationType OperationType { get; set; }
    public string Note { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
