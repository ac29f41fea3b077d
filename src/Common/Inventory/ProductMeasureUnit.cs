/*
 * Unit of measure for one product in a unit group, with its base unit id, volume to that base, and
 * base flag.
 */
namespace TorroZo.Common.Inventory;

public class ProductMeasureUnit : BaseEntity
{
    public long ProductId { get; set; }
    public long AccountId { get; set; }
    public long UnitGroupId { get; set; }
    public string Name { get; set; }
    public string PluralName { get; set; }
    public long BaseMeasureUnitId { get; set; }
    public decimal VolumeToBaseUnit { get; set; }
    public bool IsBaseUnit { get; set; }
}
