/*
 * Typed collection of product measure units over the shared collection base.
 */
namespace TorroZo.Common.Inventory;

public class ProductMeasureUnitCollection : BaseEntityCollection<ProductMeasureUnit>;
