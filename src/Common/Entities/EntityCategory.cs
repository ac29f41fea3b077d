/*
 * A category of some entity type in an account, nested by parent id, optionally owned by another
 * entity, and ordered by SortOrder.
 */
namespace TorroZo.Common.Entities;

public class EntityCategory : BaseEntity
{
    public long AccountId { get; set; }
    public EntityType EntityType { get; set; }
    public long ParentCategoryId { get; set; }
    public EntityType? OwnerEntityType { get; set; }
    public long OwnerEntityId { get; set; }
    public string Name { get; set; }
    public int SortOrder { get; set; }
    /// <summary>The ids of the entities linked to the category.</summary>
    public List<long> EntityIds { get; set; } = new();
}
