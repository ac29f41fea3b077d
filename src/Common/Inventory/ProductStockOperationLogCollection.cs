/*
 * Typed collection of stock operation log entries over the shared base.
 */
namespace TorroZo.Common.Inventory;

public class ProductStockOperationLogCollection : BaseEntityCollection<ProductStockOperationLog>;
