/*
 * Holds the process-wide settings object, filled from a JSON file whose property names match
 * OeCore's properties, plus a logging front end. Initialize must run before anything reads
 * Instance, which is null until then; InstanceDefault returns the same object. Each logging method
 * here passes its message to Log, which writes to Logger when one is set and otherwise to standard
 * error. PerformanceUtils reports slow operations along the same path.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace TorroZo;

/// <summary>
/// The platform object: the settings read from a JSON file, and the log.
/// </summary>
public partial class OeCore
{
    /// <summary>
    /// Replaced as a whole by each Initialize call; references taken earlier keep pointing to the
    /// old object.
    /// </summary>
    public static OeCore Instance { get; private set; }
    public static OeCore InstanceDefault => Instance;
    public static ILogger Logger { get; set; }

    public string DatabasesCoreDbConnectionString { get; set; }
    public bool IsInProduction { get; set; }
    public string TorroZoPortalUrl { get; set; }
    public string StaffChatWebhookUrl { get; set; }

    /// <summary>Builds <see cref="Instance"/> from a JSON settings file whose properties carry the names above.</summary>
    public static OeCore Initialize(string settingsFile)
    {
        // Json.NET builds the object with its constructor first, so properties missing from the
        // JSON keep their initializer defaults, such as the 30000 ms cancellation timeout.
        Instance = JsonConvert.DeserializeObject<OeCore>(File.ReadAllText(settingsFile));
        return Instance;
    }

    public static void LogDebug(string message) => Log(LogLevel.Debug, default, null, message);
    public static void LogInformation(string message, Exception exception = null) => Log(LogLevel.Information, default, exception, message);
    public static void LogWarning(string message, Exception exception = null) => Log(LogLevel.Warning, default, exception, message);
    /// <summary>
    /// Data is appended as JSON after a space: message "Retry" with new { Count = 2 } logs Retry
    /// {"Count":2}.
    /// </summary>
    public static void LogWarning(EventId eventId, string message, object data = null) =>
        Log(LogLevel.Warning, eventId, null, data == null ? message : $"{message} {JsonConvert.SerializeObject(data)}");
    public static void LogError(string message, Exception exception = null) => Log(LogLevel.Error, default, exception, message);
    public static void LogError(EventId eventId, Exception exception, string message) => Log(LogLevel.Error, eventId, exception, message);
    public static void LogCritical(string message, Exception exception = null) => Log(LogLevel.Critical, default, exception, message);
    /// <summary>
    /// Falls back to the exception's own message when none is given; if both are null the logged
    /// message is null.
    /// </summary>
    public static void LogException(Exception exception, string message = null) => Log(LogLevel.Error, default, exception, message ?? exception?.Message);

    public static void Log(LogLevel level, EventId eventId, Exception exception, string message)
    {
        if (Logger != null)
        {
            Logger.Log(level, eventId, exception, message);
            return;
        }

        // With no logger set, Debug and Trace entries are dropped; Information and above go to
        // stderr, with the exception on the next line.
        if (level >= LogLevel.Information)
            Console.Error.WriteLine($"[{level}] {message}{(exception == null ? "" : Environment.NewLine + exception)}");
    }

    public static class Presets
    {
        public static class LogEventIds
        {
            public static class Core
            {
                public static readonly EventId GENERAL_ERROR = new(1000, nameof(GENERAL_ERROR));
            }

            public static class Workflow
            {
                public static readonly EventId GENERAL_JOB_ERROR = new(2000, nameof(GENERAL_JOB_ERROR));
                public static readonly EventId GENERAL_WORKFLOW_TRANSITION_ERROR = new(2001, nameof(GENERAL_WORKFLOW_TRANSITION_ERROR));
                public static readonly EventId GENERAL_WORKFLOW_SCHEDULER_ERROR = new(2002, nameof(GENERAL_WORKFLOW_SCHEDULER_ERROR));
            }
        }
    }
}

public static class PerformanceUtils
{
    /// <summary>Logs the message at the given level when the stopwatch has run for the expected time or longer.</summary>
    public static void CheckAndAlertPerformance(this Stopwatch stopwatch, string message, int expectedMilliseconds, LogLevel level)
    {
        // The threshold is inclusive: a 500 ms run with expectedMilliseconds 500 is logged as
        // "message (500ms)".
        if (stopwatch.ElapsedMilliseconds >= expectedMilliseconds)
            OeCore.Log(level, default, null, $"{message} ({stopwatch.ElapsedMilliseconds}ms)");
    }
}
