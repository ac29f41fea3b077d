/*
 * Kinds of record that fields, categories and locations attach to, kinds of custom entity, and the
 * data types a custom field can take; NotDefined aliases None at zero in the first two.
 */
namespace TorroZo.Common.Entities;

public enum EntityType
{
    None = 0,
    NotDefined = None,
    Any = 1,
    Product = 2,
    InventoryLocations = 3,
    OSite = 4,
    OSiteSettings = 5,
    SiteContent = 6,
    SiteContentCategory = 7,
    SitePageCategory = 8,
    SiteThemeCategory = 9,
    SiteThemeTemplate = 10,
    SalesChannel = 11,
    Contact = 12,
    Lead = 13,
    Target = 14,
    Customer = 15
}

public enum CustomEntityType
{
    None = 0,
    NotDefined = None,
    Default = 1,
    ThemeSetting = 2,
    ContentSetting = 3
}

public enum EntityFieldType
{
    NotDefined = 0,
    Text = 1,
    Number = 2,
    Date = 3,
    Boolean = 4,
    Select = 5
}
