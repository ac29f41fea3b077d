using System.Reflection;

namespace TorroZo.Common.Workflows;

/// <summary>A settable property of a system entity as workflows and imports name it: the alias is the property name.</summary>
public class SimpleWorkflowEntityField
{
    public string Alias { get; set; }
    public string CallerMemberName { get; set; }
    public string DataFullClassName { get; set; }

    private static IEnumerable<PropertyInfo> Properties(string fullName) =>
        AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null)
            ?.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite) ?? [];

    private static SimpleWorkflowEntityField Field(PropertyInfo p, string fullName) =>
        new() { Alias = p.Name, CallerMemberName = p.Name, DataFullClassName = fullName };

    /// <summary>The plain-valued properties (text, numbers, dates, flags, enums) but Id and the owner account.</summary>
    public static List<SimpleWorkflowEntityField> GetSimplifiedWorkflowEntityFields(string fullName) =>
        Properties(fullName).Where(p => p.Name is not ("Id" or "OwnerAccountId" or "AccountId") &&
                                        (Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType) is var t &&
                                        (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime)))
            .Select(p => Field(p, fullName)).ToList();

    /// <summary>The long properties that hold the id of an associated record (named Associated…Id).</summary>
    public static List<SimpleWorkflowEntityField> GetEntityAssociationWorkflowEntityFields(string fullName) =>
        Properties(fullName).Where(p => p.PropertyType == typeof(long) && p.Name.StartsWith("Associated") && p.Name.EndsWith("Id"))
            .Select(p => Field(p, fullName)).ToList();
}
