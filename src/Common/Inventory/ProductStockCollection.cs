/*
 * Typed collection of product stock rows over the shared collection base.
 */
namespace TorroZo.Common.Inventory;

public class ProductStockCollection : BaseEntityCollection<ProductStock>;
