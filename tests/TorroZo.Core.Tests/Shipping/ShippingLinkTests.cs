/*
 * Exercises the managers that link shipping methods to countries, address locations and sites,
 * plus the rate-group manager. Each test works on its own method, location, site or account ids,
 * so its queries only match rows it created. Together the tests pin down several behaviours.
 * Linking the same country twice reuses the existing row, and deletes remove one link or a whole
 * method's links. Location and site queries filter by their key, and rate groups need a name and
 * can only be deleted by their own account.
 */
using TorroZo.Common.Shipping;
using TorroZo.Core.Shipping;
using TorroZo.Core.Shippings;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Shipping;

public class ShippingLinkTests
{
    [Fact]
    public async Task MethodCountriesAreLinkedOnceListedUnlinkedAndCleared()
    {
        var methodId = TestHost.NewId();
        var link = await ShippingMethodCountryManager.CreateShippingMethodCountryAsync(new ShippingMethodCountry { ShippingMethodId = methodId, CountryId = 44 });
        // A second create for the same method and country returns the existing link's id rather
        // than adding a duplicate row.
        Assert.Equal(link.Id, (await ShippingMethodCountryManager.CreateShippingMethodCountryAsync(new ShippingMethodCountry { ShippingMethodId = methodId, CountryId = 44 })).Id);
        await ShippingMethodCountryManager.CreateShippingMethodCountryAsync(new ShippingMethodCountry { ShippingMethodId = methodId, CountryId = 33 });
        await ShippingMethodCountryManager.CreateShippingMethodCountryAsync(new ShippingMethodCountry { ShippingMethodId = methodId, CountryId = 49 });

        Assert.True(await ShippingMethodCountryManager.DeleteShippingMethodCountryAsync(new ShippingMethodCountry { ShippingMethodId = methodId, CountryId = 44 }));
        // After country 44 is unlinked, only 33 and 49 remain, in that order.
        Assert.Equal([33L, 49L], (await ShippingMethodCountryManager.GetShippingMethodCountrysAsync(new ShippingMethodCountryQuery { ShippingMethodId = methodId })).Select(l => l.CountryId));
        // Clearing works on the method id alone and removes every remaining country link for it.
        Assert.True(await ShippingMethodCountryManager.ClearShippingMethodCountryAsync(methodId));
        Assert.Empty(await ShippingMethodCountryManager.GetShippingMethodCountrysAsync(new ShippingMethodCountryQuery { ShippingMethodId = methodId }));
    }

    [Fact]
    public async Task MethodLocationsAreListedByLocation()
    {
        long methodId = TestHost.NewId(), locationId = TestHost.NewId();
        await EntityStore.InsertAsync(new ShippingMethodLocation { ShippingMethodId = methodId, AddressLocationId = locationId });
        // The second row uses a different location, so the query below must skip it for the
        // single-result assertion to hold.
        await EntityStore.InsertAsync(new ShippingMethodLocation { ShippingMethodId = methodId, AddressLocationId = locationId + 1 });

        var found = await ShippingMethodLocationManager.GetShippingMethodLocationsAsync(new ShippingMethodLocationQuery { AddressLocationId = locationId });

        Assert.Equal(methodId, Assert.Single(found).ShippingMethodId);
    }

    [Fact]
    public async Task MethodSitesAreLinkedListedAndUnlinked()
    {
        long methodId = TestHost.NewId(), siteId = TestHost.NewId();
        await ShippingMethodSiteManager.CreateShippingMethodSiteAsync(new ShippingMethodSite { ShippingMethodId = methodId, SiteId = siteId });
        Assert.Single(await ShippingMethodSiteManager.GetShippingMethodSitesAsync(new ShippingMethodSiteQuery { SiteId = siteId }));
        // Deletion is keyed by the method and site pair rather than by a row id.
        Assert.True(await ShippingMethodSiteManager.DeleteShippingMethodSiteAsync(methodId, siteId));
        Assert.Empty(await ShippingMethodSiteManager.GetShippingMethodSitesAsync(new ShippingMethodSiteQuery { SiteId = siteId }));
    }

    [Fact]
    public async Task RateGroupsAreCreatedPagedUpdatedAndDeletedOnlyByTheirAccount()
    {
        var accountId = TestHost.NewId();
        // A group with no name is rejected, and the create call returns null.
        Assert.Null(await ShippingRateGroupManager.CreateShippingRateGroupAsync(new ShippingRateGroup { AccountId = accountId }));
        // The rename below must be saved before the paged read, or the first page would still show
        // "Heavy".
        var heavy = await ShippingRateGroupManager.CreateShippingRateGroupAsync(new ShippingRateGroup { AccountId = accountId, Name = "Heavy" });
        await ShippingRateGroupManager.CreateShippingRateGroupAsync(new ShippingRateGroup { AccountId = accountId, Name = "Light" });
        heavy.Name = "Bulky";
        await ShippingRateGroupManager.UpdateShippingRateGroupAsync(heavy);

        // Page index 0 with a page size of 1 returns one row, while TotalRecordsCount still counts
        // both groups.
        var page = await ShippingRateGroupManager.GetShippingRateGroupsAsync(0, 1, accountId);
        Assert.Equal(("Bulky", 2), (Assert.Single(page).Name, page.TotalRecordsCount));
        // A delete under another account id leaves the group in place and returns false.
        Assert.False(await ShippingRateGroupManager.DeleteShippingRateGroupAsync(accountId + 1, heavy.Id));
        Assert.True(await ShippingRateGroupManager.DeleteShippingRateGroupAsync(accountId, heavy.Id));
        // A page size of 0 still returns the remaining group here.
        Assert.Equal("Light", Assert.Single(await ShippingRateGroupManager.GetShippingRateGroupsAsync(0, 0, accountId)).Name);
    }
}
