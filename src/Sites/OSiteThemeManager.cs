using System.Threading.Tasks;
using TorroZo.Common.Boilerplate;
using TorroZo.Common.Entities;
using TorroZo.Common.Sites;
using TorroZo.Core.Entities;
using TorroZo.Data.Sites;

namespace TorroZo.Core.Sites;

/// <summary>
/// Theme operations per site. Invalid ids return an empty collection, false or null.
/// </summary>
public static class OSiteThemeManager
{
    public static Task<OSiteThemeCollection> GetPurchasedThemesAsync(long siteId)
    {
        if (siteId > 0)
        {
            return OSiteThemeCommand.GetPurchasedThemesAsync(siteId);
        }

        return Task.FromResult(new OSiteThemeCollection());
    }

    public static Task<bool> ActivateThemeAsync(long siteId, long themeId)
    {
        if (siteId > 0 && themeId > 0)
        {
            return OSiteThemeCommand.ActivateThemeAsync(siteId, themeId);
        }

        return Task.FromResult(false);
    }


    public static Task<OSiteTheme> GetThemeAsync(long themeId)
    {
        if (themeId <= 0)
        {
            return Task.FromResult<OSiteTheme>(null);
        }

        return OSiteThemeCommand.GetThemeAsync(themeId);
    }

    public static Task<bool> UpgradeThemeAsync(long siteId, long themeId)
    {
        if (siteId > 0 && themeId > 0)
        {
            return OSiteThemeCommand.UpgradeThemeAsync(siteId, themeId);
        }

        return Task.FromResult(false);
    }

    /// <summary>
    /// Buying a theme means creating a theme record for the site from a template. Both the site id
    /// and the template id must be set.
    /// </summary>
    public static Task<OSiteTheme> PurchaseThemeAsync(OSiteTheme themeToPurchase)
    {
        if (themeToPurchase?.SiteId > 0 && themeToPurchase?.ThemeTemplateId > 0)
        {
            return OSiteThemeCommand.CreateThemeAsync(themeToPurchase);
        }

        return Task.FromResult<OSiteTheme>(null);
    }

    /// <summary>
    /// Loads the template's field values for this theme and fills in values for any fields that
    /// have none. When no values come back it returns an empty collection and fills nothing.
    /// </summary>
    public static async Task<EntityFieldValueCollection> GetThemeSettingsAsync(long themeTemplateId, long themeId)
    {
        var values = await EntityFieldValueManager.GetValuesAsync(entityType: EntityType.SiteThemeTemplate,
            forEntityId: themeTemplateId, customEntityType: CustomEntityType.Default, skipSystemFields: false,
            parentEntityFieldId: themeId, skipCache: false);
        var fields = await EntityFieldManager.GetFieldsAsync(entityType: EntityType.SiteThemeTemplate,
            groupEntityId: themeTemplateId, skipCache: false, entityIdReferenceId: themeId);

        values?.GenerateMissingEntityFieldValues(fields);

        return values ?? new EntityFieldValueCollection();
    }
}
