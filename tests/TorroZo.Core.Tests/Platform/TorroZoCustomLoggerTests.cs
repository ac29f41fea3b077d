/*
 * Checks that TorroZoCustomLogger, wrapping an ILogger, posts one JSON body per forwarded entry to
 * OeCore.Instance.HttpLoggerEndpoint, which is a local listener here. Only the plain Information
 * entry reaches the listener. Its body carries the rendered message, the level name and the raw
 * parameters.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using TorroZo.Core.Platform;

namespace TorroZo.Core.Tests.Platform;

public class TorroZoCustomLoggerTests
{
    private sealed class InformationLogger : ILogger
    {
        public void Log<TState>(LogLevel level, EventId id, TState state, Exception e, Func<TState, Exception, string> f) { }
        /// <summary>
        /// Information and above are enabled, so the LogDebug call below is filtered out by the
        /// wrapped logger's level.
        /// </summary>
        public bool IsEnabled(LogLevel level) => level >= LogLevel.Information;
        public IDisposable BeginScope<TState>(TState state) => null;
    }

    [Fact]
    public void PostsEachEnabledEntryToTheHttpLoggerEndpoint()
    {
        using var listener = new TestHost.Listener();
        OeCore.Instance.HttpLoggerEndpoint = listener.Url;
        try
        {
            var logger = new TorroZoCustomLogger(new InformationLogger());
            logger.LogInformation("order {OrderId} paid", 42);
            logger.LogDebug("not enabled");
            // An entry with event id 900001 is not forwarded, even though Information is enabled.
            logger.LogInformation(new EventId(900001), "not forwarded");
        }
        finally
        {
            OeCore.Instance.HttpLoggerEndpoint = null;
        }

        var entry = JObject.Parse(Assert.Single(listener.Bodies));
        Assert.Equal("order 42 paid", (string)entry["message"]);
        Assert.Equal("Information", (string)entry["logLevel"]);
        // The parameter keeps its numeric value 42, separate from the rendered message text.
        Assert.Equal(42, (int)entry["parameters"][0]);
    }
}
