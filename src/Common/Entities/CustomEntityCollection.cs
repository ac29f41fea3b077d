/*
 * Typed collection of custom entities over the shared entity collection base.
 */
namespace TorroZo.Common.Entities;

public class CustomEntityCollection : BaseEntityCollection<CustomEntity>;
