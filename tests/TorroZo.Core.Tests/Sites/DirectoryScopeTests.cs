/*
 * Tests enabled countries and languages per scope. An account with a default country or language
 * has that single value enabled at account and site scope unless a set is stored. Batch
 * association replaces the set stored for a scope. UkAndFranceAsync picks the two countries from
 * the system list by ISO code.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Directory;
using TorroZo.Core.Countries;
using TorroZo.Core.Languages;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Sites;

public class DirectoryScopeTests
{
    [Fact]
    public async Task EnabledCountriesAreSeededWithTheAccountDefaultPerScope()
    {
        // Both tests rely on the system list containing GB and FR; First throws if either is
        // missing.
        var (uk, fr) = await UkAndFranceAsync();
        var account = await EntityStore.InsertAsync(new TorroZoAccount { DefaultCountryId = uk.Id });
        var site = await SiteTests.NewSiteAsync(account.Id);

        // With no stored set, the account's default country is the one enabled country.
        Assert.Equal(uk.Id, Assert.Single(await CountryManager.GetEnabledCountriesAsync(new CountryAssociationData { AccountId = account.Id })).Id);
        // A site in the same account gets the same default.
        Assert.Equal(uk.Id, Assert.Single(await CountryManager.GetEnabledCountriesAsync(new CountryAssociationData { AccountId = account.Id, SiteId = site.Id })).Id);
        // Checks that the system records have their expected names and numeric code.
        Assert.Equal(("United Kingdom", "826", "France"), (uk.Name, uk.NumericIsoCode, fr.Name));
    }

    private static async Task<(Country, Country)> UkAndFranceAsync()
    {
        var countries = await CountryManager.GetAllCountriesInSystemAsync();
        return (countries.First(c => c.TwoLetterIsoCode == "GB"), countries.First(c => c.TwoLetterIsoCode == "FR"));
    }

    [Fact]
    public async Task CountryAssociationsReplaceTheSetOfTheMostSpecificScope()
    {
        var (uk, fr) = await UkAndFranceAsync();
        var account = await EntityStore.InsertAsync(new TorroZoAccount { DefaultCountryId = uk.Id });
        long channelId = TestHost.NewId(), methodId = TestHost.NewId();

        // One call names both a channel and a method, and returns both countries.
        var set = await CountryManager.BatchUpdateCountryAssociationAsync(new CountryAssociationData
            { AccountId = account.Id, SalesChannelId = channelId, ShippingMethodId = methodId, Countries = [uk, fr] });
        Assert.Equal(2, set.Count);
        // The method-scope read still yields only the account default, not the two countries just
        // set.
        Assert.Equal(uk.Id, Assert.Single(await CountryManager.GetEnabledCountriesAsync(new CountryAssociationData { AccountId = account.Id, ShippingMethodId = methodId })).Id);
        // Setting France on the method scope alone replaces that scope's set.
        await CountryManager.BatchUpdateCountryAssociationAsync(new CountryAssociationData { AccountId = account.Id, ShippingMethodId = methodId, Countries = [fr] });
        Assert.Equal(fr.Id, Assert.Single(await CountryManager.GetEnabledCountriesAsync(new CountryAssociationData { AccountId = account.Id, ShippingMethodId = methodId })).Id);
        // The channel read still has both countries after the method-scope change.
        Assert.Equal(2, (await CountryManager.GetEnabledCountriesAsync(new CountryAssociationData { AccountId = account.Id, SalesChannelId = channelId })).Count);
        // Associating an empty list with the account returns an empty result.
        Assert.Empty(await CountryManager.AssociateCountryToAccountAsync(account.Id, []));
    }

    [Fact]
    public async Task EnabledLanguagesAreSeededAndReplacedPerSiteOrAccount()
    {
        var languages = await LanguageManager.GetAllLanguagesInSystemAsync();
        // Languages are picked by culture; First throws if either culture is missing.
        var (en, de) = (languages.First(l => l.Culture == "en"), languages.First(l => l.Culture == "de"));
        var account = await EntityStore.InsertAsync(new TorroZoAccount { DefaultLanguageId = en.Id });
        var site = await SiteTests.NewSiteAsync(account.Id);

        // The site starts with the account's default language as its only one.
        Assert.Equal(en.Id, Assert.Single(await LanguageManager.GetEnabledLanguagesAsync(new LanguageAssociationData { AccountId = account.Id, SiteId = site.Id })).Id);
        var set = await LanguageManager.BatchUpdateLanguageAssociationAsync(new LanguageAssociationData { AccountId = account.Id, SiteId = site.Id, Languages = [de, en] });
        // The returned set is ordered by name, not by the order given.
        Assert.Equal(["English", "German"], set.Select(l => l.Name));
        // Replacing the site's set leaves the account scope with only its default.
        Assert.Equal(en.Id, Assert.Single(await LanguageManager.GetEnabledLanguagesAsync(new LanguageAssociationData { AccountId = account.Id })).Id);
    }
}
