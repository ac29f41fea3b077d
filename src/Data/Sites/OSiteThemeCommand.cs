using TorroZo.Common.Sites;

namespace TorroZo.Data.Sites;

public static class OSiteThemeCommand
{
    public static async Task<OSiteThemeCollection> GetPurchasedThemesAsync(long siteId) =>
        (await EntityStore.ListAsync<OSiteTheme>(t => t.SiteId == siteId)).ToCollection<OSiteTheme, OSiteThemeCollection>();

    public static Task<OSiteTheme> GetThemeAsync(long themeId) => EntityStore.GetAsync<OSiteTheme>(themeId);

    /// <summary>A site's copy of the template: its name and version, unless the theme gives them.</summary>
    public static async Task<OSiteTheme> CreateThemeAsync(OSiteTheme theme)
    {
        var template = await EntityStore.GetAsync<OSiteThemeTemplate>(theme.ThemeTemplateId);
        if (template == null) return null;
        theme.Name ??= template.Name;
        if (theme.TemplateVersion <= 0) theme.TemplateVersion = template.Version;
        return await EntityStore.InsertAsync(theme);
    }

    /// <summary>Makes the site's theme the active one of the site.</summary>
    public static async Task<bool> ActivateThemeAsync(long siteId, long themeId)
    {
        var site = await EntityStore.GetAsync<OSite>(siteId);
        if (site == null || (await GetThemeAsync(themeId))?.SiteId != siteId) return false;
        site.ActiveThemeId = themeId;
        return await EntityStore.UpdateAsync(site) != null;
    }

    /// <summary>Brings the site's theme to its template's current version.</summary>
    public static async Task<bool> UpgradeThemeAsync(long siteId, long themeId)
    {
        var theme = await GetThemeAsync(themeId);
        var template = await EntityStore.GetAsync<OSiteThemeTemplate>(theme?.ThemeTemplateId ?? 0);
        if (theme?.SiteId != siteId || template == null) return false;
        theme.TemplateVersion = template.Version;
        return await EntityStore.UpdateAsync(theme) != null;
    }
}
