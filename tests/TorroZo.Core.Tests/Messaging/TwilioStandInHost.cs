using System.Runtime.CompilerServices;
using TorroZo.Stubs.Twilio;

namespace TorroZo.Core.Tests.MessagingTests;

/// <summary>Starts the Twilio stand-in at the TwilioApiBase setting and points the setting where it listens.</summary>
internal static class TwilioStandInHost
{
    [ModuleInitializer]
    internal static void Start()
    {
        if (OeCore.Instance == null) TestHost.Init();
        OeCore.Instance.TwilioApiBase = TwilioStandIn.Start(OeCore.Instance.TwilioApiBase).TrimEnd('/');
    }
}
