namespace TorroZo.Common.Inventory { }
namespace TorroZo.Data.Inventory { }
namespace TorroZo.Common.Boilerplate { }
