/*
 * Entity type helpers for OeCore: a shared loader that counts every defined enum member except
 * None as loaded, a logging overload that appends a stack trace, and default category names taken
 * from another class.
 */
using TorroZo.Common.Entities;

namespace TorroZo;

public partial class OeCore
{
    /// <summary>
    /// Built once when the class initializes and shared by all callers.
    /// </summary>
    public static EntityTypeLoader TypeLoader { get; } = new();

    public static void LogError(string message, string stackTrace) => LogError($"{message}{Environment.NewLine}{stackTrace}");

    /// <summary>The default names the managers seed.</summary>
    public static class DefaultNames
    {
        public static class Entities
        {
            public static class EntityCategories
            {
                public static string DefaultCategoryName(EntityType entityType) =>
                    SelsaBex.DefaultNames.Entities.EntityCategories.DefaultCategoryName(entityType);
            }
        }
    }
}

/// <summary>The entity types the platform has loaded: every member of EntityType and CustomEntityType but None.</summary>
public class EntityTypeLoader
{
    /// <summary>
    /// Enum.IsDefined rejects numbers cast into the enum that match no member, so (EntityType)999
    /// gives false.
    /// </summary>
    public bool EntityTypeExistsAndLoaded(EntityType entityType) =>
        entityType != EntityType.None && Enum.IsDefined(entityType);

    public EntitySystemDefaults EntitySystemDefaults { get; } = new();
}

public class EntitySystemDefaults
{
    public bool CustomEntityTypeDefined(CustomEntityType customEntityType) =>
        customEntityType != CustomEntityType.None && Enum.IsDefined(customEntityType);
}
