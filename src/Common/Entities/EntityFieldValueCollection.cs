/*
 * Typed collection of field values over the shared entity collection base.
 */
namespace TorroZo.Common.Entities;

public class EntityFieldValueCollection : BaseEntityCollection<EntityFieldValue>;
