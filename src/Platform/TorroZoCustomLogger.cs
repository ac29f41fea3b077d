using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;

namespace TorroZo.Core.Platform;

/// <summary>
/// Wraps another logger and also posts each enabled entry to the configured HTTP collector.
/// </summary>
public class TorroZoCustomLogger : ILogger
{
    private readonly ILogger parentLogger;

    public TorroZoCustomLogger(ILogger parentLogger)
    {
        this.parentLogger = parentLogger;
    }

    public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception
                           , Func<TState, Exception, string> formatter)
    {
        // A failure in the wrapped logger is swallowed so the HTTP forwarding still runs.
        try
        {
            parentLogger.Log(logLevel, eventId, state, exception, formatter);
        }
        catch (Exception)
        {
        }

        if (!IsEnabled(logLevel)) return;

        // Entries with event id 900001 are never forwarded, which keeps those entries from going
        // to the collector.
        if (OeCore.Instance.HttpLoggerEndpoint.IsNotNullOrEmpty() && eventId.Id != 900001)
        {
            // Reads the private "_values" field by reflection; for state types without that field,
            // parameters stays null and is omitted.
            object[] parameters = ((object)state)?.GetFieldValue("_values") as object[];
            Dictionary<string, object> requestBody = new Dictionary<string, object>();
            var loggerName = (parentLogger?.GetPropertyValue("Loggers") as Array)?.GetValue(0)?.GetPropertyValue("Category") as string;

            try
            {
                // Only the first IPv4 address is sent; a DNS lookup failure just leaves hostIp
                // out.
                requestBody.Add("hostIp", Dns.GetHostEntry(Dns.GetHostName())?.AddressList?.FirstOrDefault(ip => ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)?.ToString());
            }
            catch
            {
            }

            requestBody.Add("loggerName", loggerName);
            requestBody.Add("environment", OeCore.Instance.IsInProduction ? "Production" : "Dev");
            requestBody.Add("dateTime", DateTime.UtcNow);
            requestBody.Add("logLevel", logLevel.ToString());
            requestBody.Add("eventId", eventId);
            requestBody.Add("message", formatter(state, exception));
            requestBody.Add("exception", exception);
            try
            {
                if (parameters is not null && parameters.Length != 0)
                    requestBody.Add("parameters", parameters);
            }
            catch
            {
            }

            var httpService = new Rest(OeCore.Instance.HttpLoggerEndpoint, new RestConfig()
            {
                OperationMode = RestMode.Async
            });
            try
            {
                if (OeCore.Instance.HttpLoggerBearerToken.IsNotNullOrEmpty())
                    httpService.AddAuthorizationHeader(OeCore.Instance.HttpLoggerBearerToken);
                // Blocks the logging call until the POST finishes; an exception here propagates to
                // the caller after the client is disposed.
                httpService.PostAsync<Dictionary<string, object>>("/", requestBody).Wait();
            }
            finally
            {
                httpService.Dispose();
            }
        }
    }


    public bool IsEnabled(LogLevel logLevel)
    {
        return parentLogger.IsEnabled(logLevel);
    }

    public IDisposable BeginScope<TState>(TState state)
    {
        return parentLogger.BeginScope(state);
    }
}
