using TorroZo.Common.Addresses;
using TorroZo.Common.Shipping;
using TorroZo.Core.Addresses;
using TorroZo.Core.Shippings;

namespace TorroZo.Core.Tests.Shipping;

public class ShippingMethodTests
{
    [Fact]
    public async Task AnAccountWithoutMethodsGetsTheDefaultOnceAndFilteredReadsDoNot()
    {
        var accountId = TestHost.NewId();
        // The filtered read runs first and returns nothing, so it creates nothing; the unfiltered
        // read that follows then finds exactly one method.
        Assert.Empty(await ShippingMethodManager.GetShippingMethodsAsync(new ShippingMethodAssociationData { AccountId = accountId, SiteId = 5 }));
        // The default method is only added when the read has no scope filter besides the account.
        var seeded = Assert.Single(await ShippingMethodManager.GetShippingMethodsAsync(new ShippingMethodAssociationData { AccountId = accountId }));
        Assert.Equal(("Default Shipping", EntityStatus.Active), (seeded.Name, seeded.Status));
        // A repeat read returns the same id, so the default is seeded once and not on every call.
        Assert.Equal(seeded.Id, Assert.Single(await ShippingMethodManager.GetShippingMethodsAsync(new ShippingMethodAssociationData { AccountId = accountId })).Id);
    }

    [Fact]
    public async Task MethodsAreCreatedUpdatedAndDeleted()
    {
        var method = await ShippingMethodManager.CreateShippingMethodAsync(new ShippingMethod { AccountId = TestHost.NewId(), Name = "Courier" });
        method.Name = "Express";
        await ShippingMethodManager.UpdateShippingMethodAsync(method);
        Assert.Equal("Express", (await ShippingMethodManager.GetShippingMethodAsync(method.Id)).Name);
        Assert.True(await ShippingMethodManager.DeleteShippingMethodAsync(method.Id));
        Assert.Null(await ShippingMethodManager.GetShippingMethodAsync(method.Id));
    }

    [Fact]
    public async Task AssociationGoesToTheFirstScopeAndDecidesEligibleAndListedMethods()
    {
        var accountId = TestHost.NewId();
        long siteId = TestHost.NewId(), channelId = TestHost.NewId(), countryId = TestHost.NewId();
        // Both methods are active, and only Local is given an association below.
        var all = await ShippingMethodManager.CreateShippingMethodAsync(new ShippingMethod { AccountId = accountId, Name = "All", Status = EntityStatus.Active });
        var local = await ShippingMethodManager.CreateShippingMethodAsync(new ShippingMethod { AccountId = accountId, Name = "Local", Status = EntityStatus.Active });

        // The batch call returns the methods now linked to the given scope.
        var linked = await ShippingMethodManager.BatchUpdateShippingMethodAssociationAsync(new ShippingMethodAssociationData
            { AccountId = accountId, SiteId = siteId, SalesChannelId = channelId, ShippingMethods = [local] });
        Assert.Equal(local.Id, Assert.Single(linked).Id);
        Assert.Equal(local.Id, Assert.Single(await ShippingMethodManager.GetShippingMethodsAsync(new ShippingMethodAssociationData { AccountId = accountId, SiteId = siteId })).Id);
        // All has no association and is eligible anywhere, while Local is eligible because the
        // site and channel match its link. Names come back in alphabetical order.
        Assert.Equal(["All", "Local"], (await ShippingMethodManager.GetEligibleShippingMethodsAsync(null, accountId, countryId, siteId, channelId)).Select(m => m.Name));
        // With another site and no channel, Local's link no longer matches, so only the
        // unassociated method is eligible.
        Assert.Equal(["All"], (await ShippingMethodManager.GetEligibleShippingMethodsAsync(null, accountId, countryId, siteId + 1)).Select(m => m.Name));
        // Two methods linked to a country scope give a returned count of 2.
        Assert.Equal(2, (await ShippingMethodManager.BatchUpdateShippingMethodAssociationAsync(new ShippingMethodAssociationData
            { AccountId = accountId, CountryId = countryId, ShippingMethods = [all, local] })).Count);
    }

    [Fact]
    public async Task APostcodeLimitsMethodsToThoseOfItsGeocodedLocation()
    {
        // Starts the loopback geocoder so the postcodes below resolve without any outside service.
        SiteStandIns.StartGeo();
        var accountId = TestHost.NewId();
        var saved = await AddressLocationManager.SaveAddressLocationAsync([await AddressLocationManager.GetGeoAddressAsync("SW1A 1AA", "uk")]);
        // The last saved location is the one the method is linked to.
        var town = saved.Last();
        var method = await ShippingMethodManager.CreateShippingMethodAsync(new ShippingMethod { AccountId = accountId, Name = "Town", Status = EntityStatus.Active });
        await ShippingMethodManager.CreateShippingMethodAsync(new ShippingMethod { AccountId = accountId, Name = "Other", Status = EntityStatus.Active });
        await ShippingMethodManager.BatchUpdateShippingMethodAssociationAsync(new ShippingMethodAssociationData
            { AccountId = accountId, AddressLocationId = town.Id, ShippingMethods = [method] });

        // The read geocodes the postcode and keeps only methods linked to the matching location.
        var found = await ShippingMethodManager.GetShippingMethodsAsync(new ShippingMethodAssociationData { AccountId = accountId, ShippingPostcode = "SW1A 1AA" });
        Assert.Equal(method.Id, Assert.Single(found).Id);
        // Other has no location link and stays eligible, and Town is added because its location
        // matches the postcode.
        Assert.Equal(["Other", "Town"], (await ShippingMethodManager.GetEligibleShippingMethodsAsync("SW1A 1AA", accountId)).Select(m => m.Name));
        // Another postcode resolves elsewhere, so Town drops out.
        Assert.Equal(["Other"], (await ShippingMethodManager.GetEligibleShippingMethodsAsync("OX1 1DP", accountId)).Select(m => m.Name));
    }

    [Fact]
    public async Task RatesAreFilteredByTheirCountryAndSiteLimitsAndExclusions()
    {
        var accountId = TestHost.NewId();
        var method = await ShippingMethodManager.CreateShippingMethodAsync(new ShippingMethod { AccountId = accountId, Name = "Courier" });
        // Local helper that adds one active rate to the same method, with optional country and
        // site criteria.
        async Task<ShippingRate> Rate(decimal amount, ShippingRateCriteria criteria = null) => await ShippingRateManager.CreateShippingRateAsync(
            new ShippingRate { ShippingMethodId = method.Id, Rate = amount, Status = EntityStatus.Active, ShippingRateCriteria = criteria });
        // Starts at 1 and is raised to 5 below, so the later reads show the stored update.
        var any = await Rate(1);
        await Rate(2, new ShippingRateCriteria { LimitedToCountryIds = [44] });
        await Rate(3, new ShippingRateCriteria { ExcludeCountryIds = [44], LimitedToSiteIds = [7] });
        any.Rate = 5;
        await ShippingRateManager.UpdateShippingRateAsync(any);

        // Country 44: the unrestricted rate and the one limited to 44 match, while rate 3 excludes
        // 44.
        Assert.Equal([5m, 2m], (await ShippingRateManager.GetShippingRatesAsync(0, 0, accountId, countryId: 44)).Select(r => r.Rate));
        // Country 33 on site 7: rate 2 is limited to 44 and drops out, and rate 3 passes its site
        // limit.
        Assert.Equal([5m, 3m], (await ShippingRateManager.GetShippingRatesAsync(0, 0, accountId, countryId: 33, siteId: 7)).Select(r => r.Rate));
        // Filtering by method alone ignores the criteria and returns all three rates.
        Assert.Equal(3, (await ShippingRateManager.GetShippingRatesAsync(0, 0, accountId, method.Id)).Count);
        Assert.True(await ShippingRateManager.DeleteShippingRateAsync(any.Id));
        // An empty rate with no method is rejected, and the call returns null.
        Assert.Null(await ShippingRateManager.CreateShippingRateAsync(new ShippingRate()));
    }
}
