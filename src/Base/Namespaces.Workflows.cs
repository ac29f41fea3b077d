// Namespaces that files of the workflow ring import without using a type from them.
namespace TorroZo.Common.Exceptions { }
namespace TorroZo.Common.Compliance { }
