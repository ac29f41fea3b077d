using System.Runtime.CompilerServices;
using TorroZo.Stubs.Dns;

namespace TorroZo.Core.Tests.Domains;

/// <summary>Starts the DNS stand-in before any test and points the DnsServer setting at it, so every MX and domain lookup goes there.</summary>
internal static class DnsStandInHost
{
    [ModuleInitializer]
    internal static void Start()
    {
        if (OeCore.Instance == null) TestHost.Init();
        OeCore.Instance.DnsServer = DnsStandIn.Start();
    }
}
