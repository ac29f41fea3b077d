namespace TorroZo.Common.Inventory { }
namespace TorroZo.Data.Inventory { }
