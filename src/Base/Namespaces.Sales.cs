// Namespaces that the sales and payment managers import but take nothing from.
namespace TorroZo.Common.BizServices { }
namespace TorroZo.Common.BizDataJobs { }
namespace TorroZo.Common.ResultModel { }
namespace TorroZo.Common.ViewModels.Payments { }
namespace TorroZo.Core.WebServices { }
namespace TorroZo.Core.SalesChannels { }
namespace TorroZo.Core.Email { }
namespace TorroZo.Shared.Extensions { }
