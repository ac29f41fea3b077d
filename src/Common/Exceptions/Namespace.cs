// The namespace that some files import; the exceptions they use live in TorroZo.Common.
namespace TorroZo.Common.Exceptions
{
}
