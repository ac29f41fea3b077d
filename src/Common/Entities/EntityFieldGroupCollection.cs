/*
 * Typed collection of field groups over the shared entity collection base.
 */
namespace TorroZo.Common.Entities;

public class EntityFieldGroupCollection : BaseEntityCollection<EntityFieldGroup>;
