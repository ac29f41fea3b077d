/*
 * Static forms of extension methods with the same names, for callers that use plain static calls.
 */
using TorroZo.Extensions;

namespace TorroZo.Shared.Helpers
{
    public static class ObjectUtils
    {
        public static string JsonSerialize(object value) => value.JsonSerialize();
    }
}

namespace TorroZo.Extensions
{
    public static partial class DateTimeUtils
    {
        /// <summary>
        /// A null date counts as invalid.
        /// </summary>
        public static bool IsValidSqlDateTime(this DateTime? value) => value?.IsValidSqlDateTime() == true;
    }
}
