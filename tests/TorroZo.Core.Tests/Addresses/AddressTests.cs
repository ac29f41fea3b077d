/*
 * Checks the address managers in three tests. The first follows an address through create, query
 * and update, then a delete in two steps: the first step only detaches the customer owner, and the
 * row goes once the account owner is removed too. The second checks a customer's default billing
 * address, made by copying the premise address. The third checks geocoding, which saves a chain of
 * locations from country down to city that can then be found by name and level.
 */
using TorroZo.Common.Addresses;
using TorroZo.Core.Addresses;

namespace TorroZo.Core.Tests.Addresses;

public class AddressTests
{
    [Fact]
    public async Task AddressesAreCreatedQueriedUpdatedAndDetachedBeforeDeletion()
    {
        var customerId = TestHost.NewId();
        // An address that carries only a CountryId is refused with null.
        Assert.Null(await AddressManager.CreateAddressAsync(new Address { CountryId = 1 }));
        var address = await AddressManager.CreateAddressAsync(new Address
            { CountryId = 1, OwnerCustomerId = customerId, OwnerAccountId = customerId, AddressLine1 = "1 High St", IsShippingAddress = true });
        address.AddressLine1 = "2 High St";
        await AddressManager.UpdateAddressAsync(address);
        var found = Assert.Single(await AddressManager.GetAddressesAsync(new AddressQuery { OwnerCustomerId = customerId, CustomerAddressOnly = true }));
        Assert.Equal("2 High St", found.AddressLine1);

        // Deleting for the customer owner only clears OwnerCustomerId to 0 while the account still
        // owns the row, so it still loads. The second delete, for the account owner, removes it.
        Assert.True(await AddressManager.DeleteAddressAsync(address.Id, deleteFromOwnerCustomerId: customerId));
        Assert.Equal(0, (await AddressManager.GetAddressAsync(address.Id)).OwnerCustomerId);
        Assert.True(await AddressManager.DeleteAddressAsync(address.Id, deleteFromOwnerAccountId: customerId));
        Assert.Null(await AddressManager.GetAddressAsync(address.Id));
    }

    [Fact]
    public async Task CustomerDefaultAddressIsCopiedFromThePremiseAddressWhenNoneMatchesThePurpose()
    {
        var customerId = TestHost.NewId();
        var premise = await AddressManager.CreateAddressAsync(new Address { CountryId = 1, OwnerCustomerId = customerId, AddressLine1 = "Yard 3" });

        // The only address has no billing flag, so a new row is expected. It is a copy of that
        // address with the billing flags set, while the original becomes the premise address.
        var billing = await AddressManager.GetCustomerDefaultAddressAsync(customerId, AddressPurpose.Billing);

        Assert.NotEqual(premise.Id, billing.Id);
        Assert.True(billing.IsDefaultCustomerBillingAddress && billing.IsBillingAddress);
        Assert.Equal("Yard 3", billing.AddressLine1);
        Assert.True((await AddressManager.GetAddressAsync(premise.Id)).IsPremiseAddress);
        // A second call finds the copy made above instead of making another.
        Assert.Equal(billing.Id, (await AddressManager.GetCustomerDefaultAddressAsync(customerId, AddressPurpose.Billing)).Id);
    }

    [Fact]
    public async Task GeocodedAddressesAreSavedAsLocationsAndFoundByLevel()
    {
        SiteStandIns.StartGeo();
        var geo = await AddressLocationManager.GetGeoAddressAsync("OX1 1DP", "uk");
        Assert.Equal("Oxford, OX1 1DP, United Kingdom", geo.FormattedAddress);
        // Leaving out the country, or adding a "Flat #2," prefix, must still give the same
        // formatted address.
        Assert.Equal(geo.FormattedAddress, (await AddressLocationManager.GetGeoAddressAsync("OX1 1DP")).FormattedAddress);
        Assert.Equal(geo.FormattedAddress, (await AddressLocationManager.GetGeoAddressAsync("Flat #2, OX1 1DP", "uk")).FormattedAddress);
        Assert.Equal("Oxford", (await AddressLocationManager.GetGeoNamesAsync(51.75m, -1.25m, 10))[0].Name);

        var saved = await AddressLocationManager.SaveAddressLocationAsync([geo]);
        // One geocoded result saves four locations, country first and city last, so index 1 is the
        // region and index 2 the county asked for at level 2 below.
        Assert.Equal(["United Kingdom", "England", "Oxfordshire", "Oxford"], saved.Select(l => l.Name));
        // The lower-case "oxfordshire" still matches the saved "Oxfordshire".
        var county = await AddressLocationManager.FindAddressLocationAsync("oxfordshire", "United Kingdom", 2);
        Assert.Equal(saved[2].Id, county.Id);
        var uk = (await TorroZo.Core.Countries.CountryManager.GetAllCountriesInSystemAsync()).First(c => c.TwoLetterIsoCode == "GB");
        // The country can be given by its id instead of its name; here it is the country whose
        // two-letter code is GB.
        Assert.Equal(county.Id, (await AddressLocationManager.FindAddressLocationAsync("oxfordshire", null, 2, countryId: uk.Id)).Id);
        // The county's parent is the level-1 location saved above.
        Assert.Equal(saved[1].Id, (await AddressLocationManager.GetAddressLocationAsync(county.Id)).ParentLocationId);
    }
}
