using System.Text;

namespace TorroZo.Extensions;

public static partial class StringUtils
{
    /// <summary>The UTF-8 bytes of the text in a stream at position 0 (empty for null).</summary>
    public static Stream GenerateStreamFromString(this string value) => new MemoryStream(Encoding.UTF8.GetBytes(value ?? ""));

    /// <summary>The stream's content from its start, read as UTF-8.</summary>
    public static string GetStringFromStream(this Stream stream)
    {
        stream.Position = 0;
        return new StreamReader(stream, Encoding.UTF8).ReadToEnd();
    }
}

public static partial class StringExtensions
{
    /// <summary>The first maxLength characters, with the suffix added when the text was cut; null stays null.</summary>
    public static string SubString(this string value, int maxLength, string suffix = null) =>
        value == null || value.Length <= maxLength ? value : value[..maxLength] + suffix;
}
