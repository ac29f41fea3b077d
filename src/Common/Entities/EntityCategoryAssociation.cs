/*
 * Links one entity to one entity category by their ids.
 */
namespace TorroZo.Common.Entities;

public class EntityCategoryAssociation
{
    public long EntityId { get; set; }
    public long EntityCategoryId { get; set; }
}
