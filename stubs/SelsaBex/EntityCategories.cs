// Replacement of the SelsaBex.DefaultNames package (not served by any registry): the default
// category names that the managers seed, one per entity type.
namespace SelsaBex.DefaultNames.Entities;

public static class EntityCategories
{
    public const string DefaultCategory = "Default Category";

    /// <summary>"Default Category" for products, "Default Location" for inventory locations, "Default" for the others.</summary>
    public static string DefaultCategoryName<T>(T entityType) where T : struct, Enum => entityType.ToString() switch
    {
        "Product" => DefaultCategory,
        "InventoryLocations" => "Default Location",
        _ => "Default"
    };
}
