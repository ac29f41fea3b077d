/*
 * Named field group for an entity type and record, optionally of a custom entity, with the group
 * it was cloned from.
 */
namespace TorroZo.Common.Entities;

public class EntityFieldGroup : BaseEntity
{
    public long AccountId { get; set; }
    public EntityType EntityType { get; set; }
    public long EntityId { get; set; }
    public CustomEntityType? CustomEntityType { get; set; }
    public long CustomEntityOwnerId { get; set; }
    public string Name { get; set; }
    public long ClonedFromGroupId { get; set; }
}
