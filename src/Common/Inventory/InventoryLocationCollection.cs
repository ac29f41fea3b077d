/*
 * Typed collection of inventory locations over the shared collection base.
 */
namespace TorroZo.Common.Inventory;

public class InventoryLocationCollection : BaseEntityCollection<InventoryLocation>;
