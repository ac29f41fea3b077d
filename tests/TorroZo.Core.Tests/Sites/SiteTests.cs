/*
 * Tests site management: creation and update, lookup by id, by account and by host name, settings
 * read with or without blank entries for fields that have no value, the site cache built at first
 * read and rebuilt from given parts, and the control panel navigation tree. NewSiteAsync is also
 * the starting point of the route, product and theme tests. Each call gets a fresh account and
 * sub-domain from TestHost.NewId so that runs and tests stay apart.
 */
using TorroZo.Common.Directory;
using TorroZo.Common.Entities;
using TorroZo.Common.Sites;
using TorroZo.Core.Countries;
using TorroZo.Core.Sites;
using TorroZo.Core.Ui;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Sites;

public class SiteTests
{
    /// <summary>A new Active site of a new account, with a unique sub-domain.</summary>
    public static Task<OSite> NewSiteAsync(long accountId = 0) => OSiteManager.CreateSiteAsync(new OSite
        { AccountId = accountId > 0 ? accountId : TestHost.NewId(), Name = "Shop", SubDomainName = $"shop{TestHost.NewId()}", Status = EntityStatus.Active });

    [Fact]
    public async Task SitesAreCreatedUpdatedListedAndFoundByFqdn()
    {
        var site = await NewSiteAsync();
        // This InActive site in the same account has no sub-domain. It is expected to be left out
        // of the account listing below, which must hold exactly one site.
        await OSiteManager.CreateSiteAsync(new OSite { AccountId = site.AccountId, Name = "Closed", Status = EntityStatus.InActive });
        site.DefaultDomainName = $"{site.SubDomainName}.example.org";
        await OSiteManager.UpdateSiteAsync(site);

        Assert.Equal(site.DefaultDomainName, (await OSiteManager.GetSiteAsync(site.Id)).DefaultDomainName);
        Assert.Equal(site.Id, Assert.Single(await OSiteManager.GetSitesAsync(0, 0, site.AccountId)).Id);
        Assert.Equal(site.Id, (await OSiteManager.GetSiteByFqdnAsync($"www.{site.SubDomainName.ToUpper()}.torrozo.site")).Id);
        // An extra "beta." label between the sub-domain and the platform domain is still expected
        // to resolve to the site.
        Assert.Equal(site.Id, (await OSiteManager.GetSiteByFqdnAsync($"{site.SubDomainName}.beta.torrozo.site")).Id);
        // The custom DefaultDomainName set by the update is expected to resolve too.
        Assert.Equal(site.Id, (await OSiteManager.GetSiteByFqdnAsync(site.DefaultDomainName)).Id);
    }

    [Fact]
    public async Task SettingsAreReadWithMissingFieldsFilled()
    {
        var site = await NewSiteAsync();
        // The "logo" field is defined for the site but has no value. The "title" value is stored
        // with no field row behind it.
        var field = await EntityStore.InsertAsync(new EntityField { EntityType = EntityType.OSiteSettings, EntityIdReference = site.Id, Alias = "logo" });
        await EntityStore.InsertAsync(new EntityFieldValue { EntityType = EntityType.OSiteSettings, EntityId = site.Id, EntityFieldAlias = "title", Value = "Shop" });

        Assert.Equal("title", Assert.Single(await OSiteManager.GetSiteSettingsAsync(site.Id)).EntityFieldAlias);
        // With the fill flag on, the valueless "logo" field is expected to be added after the
        // stored "title". Site id 0 gives an empty list even with filling on.
        Assert.Equal(["title", "logo"], (await OSiteManager.GetSiteSettingsAsync(site.Id, true)).Select(v => v.EntityFieldAlias));
        Assert.Empty(await OSiteManager.GetSiteSettingsAsync(0, true));
    }

    [Fact]
    public async Task TheCacheIsBuiltAtFirstReadAndRebuiltFromGivenParts()
    {
        var site = await NewSiteAsync();
        // No cache exists yet, so this read is expected to build it. A new site has no enabled
        // countries, hence the count of 0.
        var first = await OSiteManager.GetSiteCacheByFqdnAsync($"{site.SubDomainName}.torrozo.site");
        Assert.Equal((site.Id, 0), (first.Site.Id, first.Countries.Count));

        var country = (await CountryManager.GetAllCountriesInSystemAsync()).First(c => c.TwoLetterIsoCode == "FR");
        // The rebuild replaces the cached country list with France. The settings value is stored
        // after the rebuild, yet the next read is expected to include it.
        await OSiteManager.RebuildSiteCacheAsync(site.Id, enabledCountries: [country]);
        await EntityStore.InsertAsync(new EntityFieldValue { EntityType = EntityType.OSiteSettings, EntityId = site.Id, EntityFieldAlias = "title" });

        var cache = await OSiteManager.GetSiteCacheAsync(site.Id);
        Assert.Equal(("France", "title"), (Assert.Single(cache.Countries).Name, Assert.Single(cache.SiteSettings).EntityFieldAlias));
        // Rebuilding for site id 0 is expected to return null.
        Assert.Null(await OSiteManager.RebuildSiteCacheAsync(0));
    }

    [Fact]
    public async Task TheControlPanelTreeListsTheAccountSitesAndTheOperationsOnlyForTheOperator()
    {
        var site = await SiteTests.NewSiteAsync();
        var other = await OSiteManager.CreateSiteAsync(new OSite { AccountId = site.AccountId, Name = "Z shop", Status = EntityStatus.Active });
        // A fresh user id in the site's account. The expected "websites" order puts the
        // later-created "Z shop" first, then the first site, then a divider.
        var nav = await OccUiManager.GetUserNavigationSettingAsync(TestHost.NewId(), site.AccountId);

        var web = nav.Default.Single(i => i.Id == "web").Children;
        Assert.Equal([$"sites-{other.Id}", $"sites-{site.Id}", "sites-divider"], web.Single(i => i.Id == "websites").Children.Select(i => i.Id));
        Assert.Equal(["emails-settings"], web.Single(i => i.Id == "emails").Children.Select(i => i.Id));
        // The "occ" node is expected only for the platform's own account, as the last top-level
        // item. Account 0 is expected to get the dashboard alone.
        Assert.DoesNotContain(nav.Default, i => i.Id == "occ");
        Assert.Equal("occ", (await OccUiManager.GetUserNavigationSettingAsync(1, OeCore.Instance.TorroZoAccountId)).Default.Last().Id);
        Assert.Equal(["dashboard"], (await OccUiManager.GetUserNavigationSettingAsync(1, 0)).Default.Select(i => i.Id));
    }
}
