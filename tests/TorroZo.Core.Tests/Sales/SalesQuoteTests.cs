using TorroZo.Common.Accounts;
using TorroZo.Common.Directory;
using TorroZo.Common.Sales;
using TorroZo.Common.Shipping;
using TorroZo.Core.Sales;
using TorroZo.Core.Tests.Products;
using TorroZo.Core.Currencies;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Sales;

public class SalesQuoteTests
{
    [Fact]
    public async Task CheckoutQuoteIsPricedFromTheCatalogueShippedSavedAndAnnounced()
    {
        using var chat = TestHost.StaffChat();
        var product = await Catalog.NewProductAsync("Mug");
        var currency = (await CurrencyManager.GetTorroZoGlobalCurrenciesAsync()).First(c => c.ThreeLetterCode == "EUR");
        var account = await EntityStore.InsertAsync(new TorroZoAccount { Name = "Quotes", DefaultCurrencyId = currency.Id });
        var method = await EntityStore.InsertAsync(new ShippingMethod { AccountId = account.Id, Status = EntityStatus.Active });
        await EntityStore.InsertAsync(new ShippingRate { ShippingMethodId = method.Id, Rate = 5, TaxRate = 0.2m, Status = EntityStatus.Active,
            RateCalculationType = ShippingRateCalculationType.FixedWithAllOrder });
        var quote = await SalesQuoteManager.CreateNewQuoteAsync(new CheckoutData<QuoteItem, QuoteItemCollection>
        {
            AccountId = account.Id, CustomerId = 9, SalesChannelId = 3, CurrencyId = currency.Id, BusinessName = "Fay Ltd",
            ShippingMethodId = method.Id, Items = [new QuoteItem { ProductId = product.Id, Quantity = 3, UnitPriceExclTax = 10 }]
        });
        Assert.True(quote.Id > 0);
        Assert.Equal(("Mug", "SH", EntityStatus.Submitted), (quote.QuoteItems[0].ItemName, quote.QuoteItems[0].ProductSku, quote.Status));
        Assert.Equal((30m, 5m, 1m, 1m), (quote.ItemsSubtotalExclTax, quote.ShippingCostExclTax, quote.ShippingCostTax, quote.CurrencyRateToBaseCurrency));
        Assert.Contains(chat.Bodies, b => b.Contains($"Quote Id {quote.Id} - from Fay Ltd"));
        Assert.Null(await SalesQuoteManager.CreateNewQuoteAsync(new Quote { AccountId = account.Id, CustomerId = 9, SalesChannelId = 3 }));
    }
}
