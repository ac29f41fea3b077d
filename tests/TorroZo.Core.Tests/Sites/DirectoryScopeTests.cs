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
        var (uk, fr) = (await EntityStore.InsertAsync(new Country { Name = "UK" }), await EntityStore.InsertAsync(new Country { Name = "France" }));
        var account = await EntityStore.InsertAsync(new TorroZoAccount { DefaultCountryId = uk.Id });
        var site = await SiteTests.NewSiteAsync(account.Id);

        Assert.Equal(uk.Id, Assert.Single(await CountryManager.GetEnabledCountriesAsync(new CountryAssociationData { AccountId = account.Id })).Id);
        Assert.Equal(uk.Id, Assert.Single(await CountryManager.GetEnabledCountriesAsync(new CountryAssociationData { AccountId = account.Id, SiteId = site.Id })).Id);
        Assert.Contains(await CountryManager.GetAllCountriesInSystemAsync(), c => c.Id == fr.Id);
    }

    [Fact]
    public async Task CountryAssociationsReplaceTheSetOfTheMostSpecificScope()
    {
        var (uk, fr) = (await EntityStore.InsertAsync(new Country { Name = "UK" }), await EntityStore.InsertAsync(new Country { Name = "France" }));
        var account = await EntityStore.InsertAsync(new TorroZoAccount { DefaultCountryId = uk.Id });
        long channelId = TestHost.NewId(), methodId = TestHost.NewId();

        var set = await CountryManager.BatchUpdateCountryAssociationAsync(new CountryAssociationData
            { AccountId = account.Id, SalesChannelId = channelId, ShippingMethodId = methodId, Countries = [uk, fr] });
        Assert.Equal(2, set.Count);
        Assert.Equal(uk.Id, Assert.Single(await CountryManager.GetEnabledCountriesAsync(new CountryAssociationData { AccountId = account.Id, ShippingMethodId = methodId })).Id);
        await CountryManager.BatchUpdateCountryAssociationAsync(new CountryAssociationData { AccountId = account.Id, ShippingMethodId = methodId, Countries = [fr] });
        Assert.Equal(fr.Id, Assert.Single(await CountryManager.GetEnabledCountriesAsync(new CountryAssociationData { AccountId = account.Id, ShippingMethodId = methodId })).Id);
        Assert.Equal(2, (await CountryManager.GetEnabledCountriesAsync(new CountryAssociationData { AccountId = account.Id, SalesChannelId = channelId })).Count);
        Assert.Empty(await CountryManager.AssociateCountryToAccountAsync(account.Id, []));
    }

    [Fact]
    public async Task EnabledLanguagesAreSeededAndReplacedPerSiteOrAccount()
    {
        var (en, de) = (await EntityStore.InsertAsync(new Language { Name = "English" }), await EntityStore.InsertAsync(new Language { Name = "German" }));
        var account = await EntityStore.InsertAsync(new TorroZoAccount { DefaultLanguageId = en.Id });
        var site = await SiteTests.NewSiteAsync(account.Id);

        Assert.Equal(en.Id, Assert.Single(await LanguageManager.GetEnabledLanguagesAsync(new LanguageAssociationData { AccountId = account.Id, SiteId = site.Id })).Id);
        var set = await LanguageManager.BatchUpdateLanguageAssociationAsync(new LanguageAssociationData { AccountId = account.Id, SiteId = site.Id, Languages = [de, en] });
        Assert.Equal(["English", "German"], set.Select(l => l.Name));
        Assert.Equal(en.Id, Assert.Single(await LanguageManager.GetEnabledLanguagesAsync(new LanguageAssociationData { AccountId = account.Id })).Id);
        Assert.Contains(await LanguageManager.GetAllLanguagesInSystemAsync(), l => l.Id == de.Id);
    }
}
