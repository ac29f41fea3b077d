// Replacement of the maker's TorroZo.Restme client (Utils): number parsing helpers.
namespace TorroZo.Restme.Utils;

public static class NumericUtils
{
    /// <summary>The whole numbers in the text between the separators; parts that are not numbers are left out.</summary>
    public static int[] GetIntegerArrayFromString(string value, string separator) =>
        (value ?? "").Split(separator, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(s => int.TryParse(s, out var n) ? (int?)n : null).Where(n => n.HasValue).Select(n => n.Value).ToArray();

    /// <summary>The value as a whole number; 0 when it is none.</summary>
    public static long GetLongIntegerValueFromObject(object value) =>
        value is long l ? l : long.TryParse(value?.ToString(), out var result) ? result : 0;
}
