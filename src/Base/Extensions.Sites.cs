namespace TorroZo.Extensions;

public static partial class StringExtensions
{
    /// <summary>The first maxLength characters, with the suffix added when the text was cut; null stays null.</summary>
    public static string SubString(this string value, int maxLength, string suffix = null) =>
        value == null || value.Length <= maxLength ? value : value[..maxLength] + suffix;
}

public static class GuidUtils
{
    public static bool IsNotNullOrEmpty(Guid? value) => value.HasValue && value.Value != Guid.Empty;
}

public static class EntityFieldValueExtensions
{
    /// <summary>Adds an empty value for each field that has none among the values.</summary>
    public static void GenerateMissingEntityFieldValues(this Common.Entities.EntityFieldValueCollection values, Common.Entities.EntityFieldCollection fields)
    {
        foreach (var field in fields ?? [])
            if (values.All(v => v.EntityFieldId != field.Id))
                values.Add(new Common.Entities.EntityFieldValue
                {
                    EntityFieldId = field.Id, EntityFieldAlias = field.Alias, Name = field.Name, AccountId = field.AccountId,
                    EntityType = field.EntityType, CustomEntityType = field.CustomEntityType
                });
    }
}
