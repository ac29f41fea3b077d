using System.Runtime.CompilerServices;
using TorroZo.Stubs.Elastic;

namespace TorroZo.Core.Tests.Platform;

/// <summary>Starts the Elasticsearch stand-in at the ElasticSearchUri setting, whichever module initializer runs first.</summary>
internal static class ElasticStandInHost
{
    [ModuleInitializer]
    internal static void Start()
    {
        if (OeCore.Instance == null) TestHost.Init();
        OeCore.Instance.ElasticSearchUri = ElasticStandIn.Start(OeCore.Instance.ElasticSearchUri);
    }
}
