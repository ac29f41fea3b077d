/*
 * Small reflection and JSON helpers: deserializing text to a type known only at run time, setting
 * a property by name, and reading any object as a long.
 */
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace TorroZo.Extensions;

public static partial class JsonExtensions
{
    /// <summary>
    /// Null or empty text gives null without calling Json.NET.
    /// </summary>
    public static object JsonDeserialize(this string json, Type type) =>
        json.IsNullOrEmpty() ? null : JsonConvert.DeserializeObject(json, type);
}

public static class ObjectExtensions
{
    /// <summary>
    /// GetProperty without binding flags finds only public properties, so an unknown or non-public
    /// name is silently ignored; a null target throws from GetType.
    /// </summary>
    public static void SetPropertyValue(this object target, string propertyName, object value) =>
        target.GetType().GetProperty(propertyName)?.SetValue(target, value);

    public static long GetLongIntegerValueFromObject(this object value) => Restme.Utils.NumericUtils.GetLongIntegerValueFromObject(value);
}

public static partial class StringExtensions
{
    /// <summary>Lower case words of letters and digits joined with hyphens ("Default Location" gives "default-location").</summary>
    public static string ToSeoFriendly(this string value) =>
        value == null ? null : Regex.Replace(value.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
}
