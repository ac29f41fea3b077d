/*
 * Named custom entity of an account, with its kind and owner id.
 */
namespace TorroZo.Common.Entities;

public class CustomEntity : BaseEntity
{
    public long AccountId { get; set; }
    public long OwnerId { get; set; }
    public CustomEntityType CustomEntityType { get; set; }
    public string Name { get; set; }
}
