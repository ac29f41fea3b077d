namespace TorroZo.Common.Sales;

public class SalesOrderItem : BaseEntity
{
    public long ProductId { get; set; }
    public long ProductVariantId { get; set; }
    public string ItemName { get; set; }
    public decimal Quantity { get; set; }
    public decimal MeasureVolumeInBaseUnit { get; set; } = 1;
}
