/*
 * Typed collection of entity categories over the shared collection base.
 */
namespace TorroZo.Common.Entities;

public class EntityCategoryCollection : BaseEntityCollection<EntityCategory>;
