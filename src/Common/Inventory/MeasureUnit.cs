/*
 * An account's unit of measure in a unit group, with its plural name.
 */
namespace TorroZo.Common.Inventory;

public class MeasureUnit : BaseEntity
{
    public long AccountId { get; set; }
    public long UnitGroupId { get; set; }
    public string Name { get; set; }
    public string PluralName { get; set; }
}
