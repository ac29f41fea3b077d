// The namespace TorroZo.Common.Updates, imported by OeAppElassticHealthCheck; none of its types is used there.
namespace TorroZo.Common.Updates;
