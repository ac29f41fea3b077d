/*
 * String helpers written as extension methods, so the null checks and the cleanup can be called
 * directly on a string variable that holds null.
 */
using System.Text.RegularExpressions;

namespace TorroZo.Extensions;

public static partial class StringExtensions
{
    public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);
    public static bool IsNotNullOrEmpty(this string value) => !string.IsNullOrEmpty(value);

    /// <summary>Keeps letters, digits, hyphens and underscores.</summary>
    public static string RemoveSpecialCharactersAndWhiteSpace(this string value) =>
        value == null ? null : Regex.Replace(value, "[^A-Za-z0-9_-]", string.Empty);
}
