using System.Reflection;

namespace TorroZo.Extensions;

public static class ReflectionExtensions
{
    private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>The value of the named instance field, public or not; null when there is none.</summary>
    public static object GetFieldValue(this object obj, string name) => obj?.GetType().GetField(name, Any)?.GetValue(obj);

    /// <summary>The value of the named instance property, public or not; null when there is none.</summary>
    public static object GetPropertyValue(this object obj, string name) => obj?.GetType().GetProperty(name, Any)?.GetValue(obj);
}
