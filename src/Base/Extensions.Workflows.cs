/*
 * Lenient conversion helpers for workflow code: objects read as strings and booleans, date spans
 * in whole units, fire-and-forget tasks, message variable dictionaries, and task types mapped to
 * job types by member name.
 */
namespace TorroZo.Extensions;

public static partial class StringUtils
{
    public static string GetStringValueOrEmpty(this object value, bool trim = false)
    {
        var text = value?.ToString() ?? string.Empty;
        return trim ? text.Trim() : text;
    }

    public static string GenerateRandomId() => Guid.NewGuid().ToString("N");
}

public static partial class BooleanUtils
{
    /// <summary>
    /// Only text that bool.TryParse accepts, such as "true" or " False ", converts; null, numbers
    /// like 1 and other text give the default.
    /// </summary>
    public static bool GetBooleanValueFromObject(this object value, bool defaultValue = false) =>
        bool.TryParse(value?.ToString()?.Trim(), out var result) ? result : defaultValue;
}

public static partial class DateTimeUtils
{
    /// <summary>
    /// Both bounds are exclusive, so exactly 1753-01-01 00:00 fails the check.
    /// </summary>
    private static readonly DateTime SqlMin = new(1753, 1, 1), SqlMax = new(9999, 12, 31);

    /// <summary>False for dates outside SQL's datetime range, such as MinValue and MaxValue.</summary>
    public static bool IsValidSqlDateTime(this DateTime value) => value > SqlMin && value < SqlMax;

    /// <summary>
    /// Absolute spans cut toward zero, in either argument order: 47.9 hours gives 47; weeks are
    /// whole days divided by 7, so 13 days gives 1.
    /// </summary>
    public static int TotalHoursBetween(DateTime a, DateTime b) => (int)Math.Abs((a - b).TotalHours);
    public static int TotalDaysBetween(DateTime a, DateTime b) => (int)Math.Abs((a - b).TotalDays);
    public static int TotalWeeksBetween(DateTime a, DateTime b) => TotalDaysBetween(a, b) / 7;

    public static int TotalMonthsBetween(DateTime a, DateTime b)
    {
        // Puts the later date in a, counts calendar months, then takes one off if adding them to b
        // passes a: Jan 15 to Feb 14 counts 1, but Jan 15 plus one month is Feb 15, later than Feb
        // 14, so 0.
        if (a < b) (a, b) = (b, a);
        var months = (a.Year - b.Year) * 12 + a.Month - b.Month;
        return b.AddMonths(months) > a ? months - 1 : months;
    }
}

public static partial class ThreadUtils
{
    /// <summary>Lets the task run on; a failure is logged.</summary>
    public static void RunInBackgroundAndForget(Task task) =>
        task?.ContinueWith(t => OeCore.LogError(t.Exception?.GetBaseException().Message, t.Exception),
            TaskContinuationOptions.OnlyOnFaulted);
}

public static partial class TaskExtensions
{
    /// <summary>
    /// Blocks until the task ends and rethrows the task's own exception rather than an
    /// AggregateException.
    /// </summary>
    public static T WaitAndGetResult<T>(this Task<T> task) => task.GetAwaiter().GetResult();
}

public static class TorroZoMessageVariableExtensions
{
    /// <summary>Name to Data, for rendering templates; null gives an empty dictionary.</summary>
    public static Dictionary<string, object> GetDictionaryObject(this Dictionary<string, TorroZoMessageVariable> variables) =>
        variables?.Where(v => v.Value != null).ToDictionary(v => v.Key, v => v.Value.Data) ?? new();

    public static object GetObjectValue(this Dictionary<string, TorroZoMessageVariable> variables, string name) =>
        variables != null && variables.TryGetValue(name, out var variable) ? variable?.Data : null;

    /// <summary>Reads what JsonSerialize wrote of a variable dictionary.</summary>
    public static Dictionary<string, TorroZoMessageVariable> GetMessageVariableDictionaryObject(this string json) =>
        json.JsonDeserialize<Dictionary<string, TorroZoMessageVariable>>();
}

public static class WorkflowTaskTypeExtensions
{
    /// <summary>
    /// Matches by member name; a task type with no job type of the same name gives
    /// default(JobType).
    /// </summary>
    public static TorroZo.Common.Workflows.JobType ToJobType(this TorroZo.Common.Workflows.WorkflowTaskType taskType) =>
        Enum.TryParse<TorroZo.Common.Workflows.JobType>(taskType.ToString(), out var jobType) ? jobType : default;
}
