/*
 * A stock location of an account, nested by parent id, with a code, sort order and an attached
 * entity.
 */
namespace TorroZo.Common.Inventory;

public class InventoryLocation : BaseEntity
{
    public long AccountId { get; set; }
    public long ParentLocationId { get; set; }
    public string Name { get; set; }
    public string LocationCode { get; set; }
    public TorroZo.Common.Entities.EntityType EntityType { get; set; }
    public long EntityId { get; set; }
    public int SortOrder { get; set; }
}
