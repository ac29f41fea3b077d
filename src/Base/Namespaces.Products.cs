// Namespaces that the product, inventory and promotion managers import but take nothing from.
namespace TorroZo.Common.Exceptions { }
namespace TorroZo.Common.Extensions { }
namespace TorroZo.Logging { }
namespace TorroZo.Web { }
namespace OeCore.Common.Tools { }
