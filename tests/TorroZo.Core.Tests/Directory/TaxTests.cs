using TorroZo.Common.Taxes;
using TorroZo.Core.Taxes;

namespace TorroZo.Core.Tests.Directory;

public class TaxTests
{
    [Fact]
    public async Task AnEmptyUnfilteredFirstPageSeedsOneDefaultCategory()
    {
        var accountId = TestHost.NewId();
        Assert.Empty(await TaxCategoryManager.GetTaxCategoriesAsync(accountId, nameKeywords: "none"));
        Assert.Equal("Default", Assert.Single(await TaxCategoryManager.GetTaxCategoriesAsync(accountId)).Name);
        var categories = await TaxCategoryManager.GetTaxCategoriesAsync(accountId);
        var category = Assert.Single(categories);

        category.Name = "Standard";
        Assert.Equal("Standard", (await TaxCategoryManager.UpdateTaxCategoryAsync(category)).Name);
        Assert.Null(await TaxCategoryManager.CreateTaxCategoryAsync(category));
        Assert.True(await TaxCategoryManager.DeleteTaxCategoryAsync(category.Id));
        Assert.False(await TaxCategoryManager.DeleteTaxCategoryAsync(category.Id));
        Assert.Null(await TaxCategoryManager.UpdateTaxCategoryAsync(category));
    }

    [Fact]
    public async Task RatesFilterByCountryAndCategoryWithSubCategories()
    {
        var accountId = TestHost.NewId();
        var parent = await TaxCategoryManager.CreateTaxCategoryAsync(new TaxCategory { AccountId = accountId, Name = "Goods" });
        var child = await TaxCategoryManager.CreateTaxCategoryAsync(new TaxCategory { AccountId = accountId, Name = "Food", ParentCategoryId = parent.Id });
        var standard = await TaxManager.CreateTaxRateAsync(new TaxRate { AccountId = accountId, CountryId = 1, TaxCategoryId = parent.Id, Rate = 20 });
        var reduced = await TaxManager.CreateTaxRateAsync(new TaxRate { AccountId = accountId, CountryId = 1, TaxCategoryId = child.Id, Rate = 5 });
        await TaxManager.CreateTaxRateAsync(new TaxRate { AccountId = accountId, CountryId = 2, TaxCategoryId = child.Id, Rate = 7 });
        Assert.Null(await TaxManager.CreateTaxRateAsync(new TaxRate { AccountId = accountId, TaxCategoryId = child.Id }));

        Assert.Equal(standard.Id, Assert.Single(await TaxManager.GetTaxRatesAsync(0, 0, accountId, 1, parent.Id)).Id);
        Assert.Equal(2, (await TaxManager.GetTaxRatesAsync(0, 0, accountId, 1, parent.Id, includeSubCategories: true)).Count);
        Assert.Equal(3, (await TaxManager.GetTaxRatesAsync(0, 0, accountId)).Count);

        reduced.Rate = 6;
        Assert.Equal(6, (await TaxManager.UpdateTaxRateAsync(reduced)).Rate);
        Assert.True(await TaxManager.DeleteTaxRateAsync(reduced.Id));
        Assert.Empty(await TaxManager.GetTaxRatesAsync(0, 0, 0));
    }
}
