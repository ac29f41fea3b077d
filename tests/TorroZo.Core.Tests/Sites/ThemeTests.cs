/*
 * Tests theme templates and the themes a site buys from them. Each template is approved, priced 10
 * and at version 1, and may be tied to a single site. The tests check purchase, activation and
 * upgrade to a newer template version. They also check settings that merge a theme's stored values
 * with the template's field definitions, and template listing filtered by author, site and price,
 * along with platform templates and deletion.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Sites;
using TorroZo.Core.Sites;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Sites;

public class ThemeTests
{
    /// <summary>
    /// Every template costs 10, which the price filter below relies on. A forSiteId of 0 leaves the
    /// template shared.
    /// </summary>
    private static Task<OSiteThemeTemplate> NewTemplateAsync(long authorAccountId, string name, long forSiteId = 0) =>
        OSiteThemeTemplateManager.CreateTemplateAsync(new OSiteThemeTemplate
        {
            AuthorAccountId = authorAccountId, AuthorContactId = 3, Name = name, Version = 1, Price = 10, Status = EntityStatus.Approved,
            SpecificForSiteId = forSiteId
        });

    [Fact]
    public async Task ThemesArePurchasedActivatedAndUpgraded()
    {
        var site = await SiteTests.NewSiteAsync();
        var template = await NewTemplateAsync(TestHost.NewId(), "Clean");
        // A purchase with no template id is expected to return null rather than throw.
        Assert.Null(await OSiteThemeManager.PurchaseThemeAsync(new OSiteTheme { SiteId = site.Id }));
        var theme = await OSiteThemeManager.PurchaseThemeAsync(new OSiteTheme { SiteId = site.Id, ThemeTemplateId = template.Id });

        Assert.Equal(theme.Id, Assert.Single(await OSiteThemeManager.GetPurchasedThemesAsync(site.Id)).Id);
        Assert.True(await OSiteThemeManager.ActivateThemeAsync(site.Id, theme.Id));
        // Activating the theme for a site that does not own it is expected to fail with false and
        // leave the active theme unchanged.
        Assert.False(await OSiteThemeManager.ActivateThemeAsync(site.Id + 1, theme.Id));
        Assert.Equal(theme.Id, (await OSiteManager.GetSiteAsync(site.Id)).ActiveThemeId);
        template.Version = 2;
        await OSiteThemeTemplateManager.UpdateTemplateAsync(template);
        // Upgrading is expected to copy the template's new version 2 onto the theme, with the name
        // "Clean" kept.
        Assert.True(await OSiteThemeManager.UpgradeThemeAsync(site.Id, theme.Id));
        Assert.Equal(("Clean", 2), ((await OSiteThemeManager.GetThemeAsync(theme.Id)).Name, (await OSiteThemeManager.GetThemeAsync(theme.Id)).TemplateVersion));
    }

    [Fact]
    public async Task ThemeSettingsAreTheThemeValuesWithMissingTemplateFieldsFilled()
    {
        var template = await NewTemplateAsync(TestHost.NewId(), "Bold");
        await EntityStore.InsertAsync(new EntityField { EntityType = EntityType.SiteThemeTemplate, EntityId = template.Id, Alias = "colour" });
        var font = await EntityStore.InsertAsync(new EntityField { EntityType = EntityType.SiteThemeTemplate, EntityId = template.Id, Alias = "font" });
        // Only "font" has a value, and it is stored under custom entity id 77.
        await EntityStore.InsertAsync(new EntityFieldValue { EntityType = EntityType.SiteThemeTemplate, EntityId = template.Id, EntityFieldId = font.Id,
            EntityFieldAlias = "font", CustomEntityType = CustomEntityType.Default, CustomEntityId = 77, Value = "serif" });

        // For id 77 the stored font value is expected first, with the valueless "colour" field
        // appended. For id 78 both fields are expected with null values.
        var settings = await OSiteThemeManager.GetThemeSettingsAsync(template.Id, 77);
        Assert.Equal(["font", "colour"], settings.Select(v => v.EntityFieldAlias));
        Assert.All(await OSiteThemeManager.GetThemeSettingsAsync(template.Id, 78), v => Assert.Null(v.Value));
    }

    [Fact]
    public async Task TemplatesAreListedByAuthorSiteAndPriceAndDeleted()
    {
        var authorId = TestHost.NewId();
        var site = await SiteTests.NewSiteAsync();
        var shared = await NewTemplateAsync(authorId, "Shared");
        var own = await NewTemplateAsync(authorId, "Own", site.Id);
        // This template belongs to the platform account. The author id is added to its name so
        // that it can be found among other runs' templates.
        await NewTemplateAsync(OeCore.Instance.TorroZoAccountId, $"Platform{authorId}");

        // Without a site id, site-specific templates are left out. Given site.Id, the site's own
        // template is listed as well, and the flag narrows the list to that one.
        Assert.Equal(["Shared"], (await OSiteThemeTemplateManager.GetTemplatesAsync(0, 0, authorId, 0)).Select(t => t.Name));
        Assert.Equal(["Own", "Shared"], (await OSiteThemeTemplateManager.GetTemplatesAsync(0, 0, authorId, 0, specificForSiteId: site.Id)).Select(t => t.Name));
        Assert.Equal(["Own"], (await OSiteThemeTemplateManager.GetTemplatesAsync(0, 0, authorId, 0, specificForSiteId: site.Id, showSiteSpecificTemplatesOnly: true)).Select(t => t.Name));
        // Both of the author's templates cost 10, so a minimum price of 11 leaves none.
        Assert.Empty(await OSiteThemeTemplateManager.GetTemplatesAsync(0, 0, authorId, 0, priceFrom: 11));
        Assert.Contains(await OSiteThemeTemplateManager.GetPlatformTemplatesAsync(), t => t.Name == $"Platform{authorId}");
        // After Shared is deleted, the plain listing is expected to be empty, because Own still
        // shows only when a site id is given.
        Assert.True(await OSiteThemeTemplateManager.DeleteTemplateAsync(shared.Id));
        Assert.Empty(await OSiteThemeTemplateManager.GetTemplatesAsync(0, 0, authorId, 0));
    }
}
