/*
 * JSON serialization through Newtonsoft with settings built per call, plus conversions between
 * text and UTF-8 memory streams.
 */
using System.Text;
using Newtonsoft.Json;

namespace TorroZo.Extensions;

public static partial class JsonExtensions
{
    /// <summary>
    /// Only true drops null members; null and false both write them. Reference loops are skipped
    /// instead of raising an error.
    /// </summary>
    private static JsonSerializerSettings Settings(bool? ignoreNullValues) => new()
    {
        NullValueHandling = ignoreNullValues == true ? NullValueHandling.Ignore : NullValueHandling.Include,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
    };

    public static string JsonSerialize(this object value, bool? ignoreNullValues = null) =>
        JsonConvert.SerializeObject(value, Settings(ignoreNullValues));

    /// <summary>
    /// Null, empty or whitespace text returns default without parsing, so "  " gives null for a
    /// class and 0 for an int.
    /// </summary>
    public static T JsonDeserialize<T>(this string json, bool? ignoreNullValues = null) =>
        string.IsNullOrWhiteSpace(json) ? default : JsonConvert.DeserializeObject<T>(json, Settings(ignoreNullValues));
}

public static partial class StringUtils
{
    /// <summary>The UTF-8 bytes of the text in a stream at position 0 (empty for null).</summary>
    public static Stream GenerateStreamFromString(this string value) => new MemoryStream(Encoding.UTF8.GetBytes(value ?? ""));

    /// <summary>The stream's content from its start, read as UTF-8.</summary>
    public static string GetStringFromStream(this Stream stream)
    {
        // Rewinding reads the whole content even after writes have moved the position; a stream
        // that cannot seek throws here.
        stream.Position = 0;
        return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
    }
}
