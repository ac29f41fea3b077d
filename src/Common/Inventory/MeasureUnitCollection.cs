/*
 * Typed collection of measure units over the shared entity collection base.
 */
namespace TorroZo.Common.Inventory;

public class MeasureUnitCollection : BaseEntityCollection<MeasureUnit>;
