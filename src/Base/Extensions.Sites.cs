namespace TorroZo.Extensions;

public static partial class StringExtensions
{
    /// <summary>The first maxLength characters, with the suffix added when the text was cut; null stays null.</summary>
    public static string SubString(this string value, int maxLength, string suffix = null) =>
        value == null || value.Length <= maxLength ? value : value[..maxLength] + suffix;
}
