namespace TorroZo.Common.Inventory { }
namespace TorroZo.Data.Inventory { }
namespace TorroZo.Common.Finance { }
namespace TorroZo.Data.Finance { }
namespace TorroZo.Common.Boilerplate { }
