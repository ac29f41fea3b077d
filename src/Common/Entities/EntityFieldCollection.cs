/*
 * Typed collection of entity fields over the shared entity collection base.
 */
namespace TorroZo.Common.Entities;

public class EntityFieldCollection : BaseEntityCollection<EntityField>;
