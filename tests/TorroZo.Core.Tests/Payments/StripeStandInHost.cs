using System.Runtime.CompilerServices;
using TorroZo.Stubs.Stripe;

namespace TorroZo.Core.Tests.Payments;

/// <summary>Starts the Stripe stand-in at the StripeApiBase setting and points the setting where it listens.</summary>
internal static class StripeStandInHost
{
    [ModuleInitializer]
    internal static void Start()
    {
        if (OeCore.Instance == null) TestHost.Init();
        OeCore.Instance.StripeApiBase = StripeStandIn.Start(OeCore.Instance.StripeApiBase).TrimEnd('/');
    }
}
