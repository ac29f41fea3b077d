/*
 * Tests several smaller managers against the test host's store. System settings are inserted only
 * when asked. Business events can be bulk deleted only for their owner. Account currencies are
 * seeded from the account's default currency. Entity tags are replaced per owner entity and
 * weighed across owners. Data forms need components and carry their own records. Names, owners and
 * account ids are taken from TestHost.NewId.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Directory;
using TorroZo.Common.Forms;
using TorroZo.Common.Sites;
using TorroZo.Common.Systems;
using TorroZo.Common.Tags;
using TorroZo.Core.Accounts;
using TorroZo.Core.BusinessEvents;
using TorroZo.Core.Currencies;
using TorroZo.Core.Forms;
using TorroZo.Core.Settings;
using TorroZo.Core.Tags;

namespace TorroZo.Core.Tests.Directory;

public class DirectoryTests
{
    [Fact]
    public async Task SettingIsInsertedOnlyWhenAskedAndThenUpdated()
    {
        var name = $"setting.{TestHost.NewId()}";
        // Without the insert flag an unknown name gives null. With true it is inserted, and a
        // later update of the same name must keep that row's Id.
        Assert.Null(await SystemSettingManager.UpdateSettingAsync(new SystemSetting { Name = name, Value = "1" }));
        var inserted = await SystemSettingManager.UpdateSettingAsync(new SystemSetting { Name = name, Value = "1" }, true);
        var updated = await SystemSettingManager.UpdateSettingAsync(new SystemSetting { Name = name, Value = "2" });
        Assert.Equal(inserted.Id, updated.Id);
        Assert.Equal("2", (await SystemSettingManager.GetSettingAsync(name)).Value);
        // An empty name is expected to give null.
        Assert.Null(await SystemSettingManager.GetSettingAsync(""));
    }

    [Fact]
    public async Task BusinessEventsLifeCycleAndBulkDeleteOfTheOwnersOnly()
    {
        long owner = TestHost.NewId(), stranger = TestHost.NewId();
        var first = await BusinessEventManager.CreateBusinessEventAsync(new BusinessEvent { OwnerAccountId = owner, Name = "Launch" });
        var second = await BusinessEventManager.CreateBusinessEventAsync(new BusinessEvent { OwnerAccountId = owner, Name = "Fair" });
        var foreign = await BusinessEventManager.CreateBusinessEventAsync(new BusinessEvent { OwnerAccountId = stranger, Name = "Fair" });
        first.Name = "Launch day";
        Assert.Equal("Launch day", (await BusinessEventManager.UpdateBusinessEventAsync(first)).Name);
        // An event with no Id is not updated and gives null.
        Assert.Null(await BusinessEventManager.UpdateBusinessEventAsync(new BusinessEvent()));
        // The keyword "fair" finds "Fair", so case is ignored. The stranger's event of the same
        // name is left out by OwnerAccountId.
        Assert.Equal(second.Id, Assert.Single(await BusinessEventManager.GetBusinessEventsAsync(new BusinessEventQuery { OwnerAccountId = owner, NameKeywords = "fair" })).Id);

        // Of the two ids only second belongs to owner, so the count is 1 and the stranger's event
        // must still load afterwards.
        Assert.Equal(1, await BusinessEventManager.DeleteBusinessEventsAsync(owner, [second.Id, foreign.Id]));
        Assert.NotNull(await BusinessEventManager.GetBusinessEventAsync(foreign.Id));
        Assert.True(await BusinessEventManager.DeleteBusinessEventAsync(first.Id));
        Assert.Empty(await BusinessEventManager.GetBusinessEventsAsync(new BusinessEventQuery { OwnerAccountId = owner }));
    }

    [Fact]
    public async Task AccountCurrenciesSeedTheDefaultAsBaseOnce()
    {
        var global = await CurrencyManager.GetTorroZoGlobalCurrenciesAsync();
        var euro = global.First(c => c.ThreeLetterCode == "EUR");
        var account = await AccountManager.CreateAccountAsync(new TorroZoAccount { Name = "Currencies", AccountType = TorroZoAccountType.Business, DefaultCurrencyId = euro.Id });

        // Creating the account with the euro as DefaultCurrencyId is expected to seed exactly one
        // account currency. That currency is the base and is marked system-defined.
        var seeded = Assert.Single(await CurrencyManager.GetAccountCurrenciesAsync(account.Id));
        Assert.True(seeded.IsBaseCurrency && seeded.SystemDefined);
        var usd = global.First(c => c.ThreeLetterCode == "USD");
        // The USD row reuses the global currency's Id. Its BaseCurrencyId must then point at the
        // euro, the same as the seeded row.
        await CurrencyManager.CreateOrUpdateAccountCurrency(new AccountCurrency { Id = usd.Id, AccountId = account.Id, ExchangeRateToBaseCurrency = 1.1m, Status = EntityStatus.Active });

        var currencies = await CurrencyManager.GetAccountCurrenciesAsync(account.Id);
        Assert.Equal(["EUR", "USD"], currencies.Select(c => c.ThreeLetterCode).Order());
        Assert.All(currencies, c => Assert.Equal(euro.Id, c.BaseCurrencyId));
        // A currency with no Id is refused with null.
        Assert.Null(await CurrencyManager.CreateOrUpdateAccountCurrency(new AccountCurrency { AccountId = account.Id }));
    }

    [Fact]
    public async Task EntityTagsAreReplacedAndWeighed()
    {
        long account = TestHost.NewId(), content = TestHost.NewId();
        SiteContentEntityTag Tag(string name) => new() { Name = name, OwnerAccountId = account };
        // Content gets red and blue, and content + 1 gets red. The third call below replaces
        // content's tags with red and green, so blue is dropped.
        await TagManager.UpdateEntityTagsAsync<SiteContentEntityTag, SiteContentEntityTagCollection>(EntityTagOwnerType.SiteContent, content, [Tag("red"), Tag("blue")]);
        await TagManager.UpdateEntityTagsAsync<SiteContentEntityTag, SiteContentEntityTagCollection>(EntityTagOwnerType.SiteContent, content + 1, [Tag("red")]);
        var tags = await TagManager.UpdateEntityTagsAsync<SiteContentEntityTag, SiteContentEntityTagCollection>(EntityTagOwnerType.SiteContent, content, [Tag("red"), Tag("green")]);

        Assert.Equal(["green", "red"], tags.Select(t => t.Name).Order());
        Assert.Equal(tags.Select(t => t.Id), (await TagManager.GetEntityTagsAsync<SiteContentEntityTag, SiteContentEntityTagCollection>(EntityTagOwnerType.SiteContent, content)).Select(t => t.Id));
        // With the last argument true, the id given is taken as the owner account. The three tags
        // are red and green on content and red on content + 1.
        Assert.Equal(3, (await TagManager.GetEntityTagsAsync<SiteContentEntityTag, SiteContentEntityTagCollection>(EntityTagOwnerType.SiteContent, account, true)).Count);
        // Red is on two contents, so its weight is 2.
        Assert.Equal(2, (await TagManager.PopulateTagAsync(Tag("red"))).Weight);
        // Owner type Undefined saves nothing and gives an empty list.
        Assert.Empty(await TagManager.UpdateEntityTagsAsync<SiteContentEntityTag, SiteContentEntityTagCollection>(EntityTagOwnerType.Undefined, content, [Tag("x")]));
    }

    [Fact]
    public async Task FormsNeedComponentsAndCarryTheirRecords()
    {
        var accountId = TestHost.NewId();
        var config = new FormIoTemplateConfig { Components = [new() { ["key"] = "email", ["type"] = "email" }] };
        // A form whose template config has no components is refused with null.
        Assert.Null(await DataFormManager.CreateNewFormAsync(new DataForm { AccountId = accountId, Name = "Empty", FormIoTemplateConfig = new() }));
        var form = await DataFormManager.CreateNewFormAsync(new DataForm { AccountId = accountId, Name = "Signup", FormIoTemplateConfig = config, Status = EntityStatus.Active });
        form.Name = "Sign-up";
        Assert.Equal("Sign-up", (await DataFormManager.UpdateDataFormAsync(form)).Name);
        Assert.Equal("email", (await DataFormManager.GetDataFormAsync(form.Id)).FormIoTemplateConfig.Components[0]["key"]);
        // The search text "sign" must match the renamed "Sign-up" among the account's active
        // forms.
        Assert.Equal(form.Id, Assert.Single(await DataFormManager.GetDataFormsAsync(0, 10, accountId, EntityStatus.Active, "sign")).Id);

        var record = await DataFormManager.CreateNewFormRecordAsync(new DataFormRecord { FormId = form.Id, Data = new() { ["email"] = "a@b.c" } });
        record.Data["email"] = "d@e.f";
        await DataFormManager.UpdateFormRecordAsync(record);
        Assert.Equal("d@e.f", (await DataFormManager.GetFormRecordAsync(record.Id)).Data["email"]);
        // Page size 0 is expected not to limit the list, since the single record still comes back.
        Assert.Single(await DataFormManager.GetFormRecordsAsync(0, 0, form.Id));
        Assert.True(await DataFormManager.DeleteFormRecordAsync(record.Id));
        Assert.True(await DataFormManager.DeleteDataFormAsync(form.Id));
        // Once deleted, the form is no longer listed for its account.
        Assert.Empty(await DataFormManager.GetDataFormsAsync(0, 10, accountId));
    }
}
