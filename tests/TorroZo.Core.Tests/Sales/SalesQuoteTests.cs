/*
 * Checks quote creation end to end against the data store. A catalogue product with one picture, a
 * 20% tax rate for country 44 and a fixed shipping rate are inserted first. The quote is then
 * built from checkout data whose item gives only product, quantity and net unit price. The
 * assertions expect item name, SKU, picture paths and currency text to come from the stored
 * records, totals to follow the rates, and staff chat to get a message. A later recalculation with
 * a percentage shipping method should replace only the shipping cost.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Directory;
using TorroZo.Common.Sales;
using TorroZo.Common.Shipping;
using TorroZo.Common.Storage;
using TorroZo.Common.Taxes;
using TorroZo.Core.Products;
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
        // Declared with using so the chat capture is disposed when the test ends; its Bodies are
        // searched for the quote announcement after creation.
        using var chat = TestHost.StaffChat();
        var product = await Catalog.NewProductAsync("Mug");
        // The same currency becomes the account default below, and the test expects a rate to base
        // currency of 1 for it.
        var currency = (await CurrencyManager.GetTorroZoGlobalCurrenciesAsync()).First(c => c.ThreeLetterCode == "EUR");
        var account = await EntityStore.InsertAsync(new TorroZoAccount { Name = "Quotes", DefaultCurrencyId = currency.Id });
        var picture = Assert.Single(await ProductPictureManager.CreateProductPicturesAsync(product.AccountId, product.Id,
            [new FileData { FileName = "mug.png", Length = 3, Data = new MemoryStream("png"u8.ToArray()) }]));
        // The tax row matches the quote's destination country 44.
        await EntityStore.InsertAsync(new TaxRate { AccountId = account.Id, CountryId = 44, TaxCategoryId = 4, Rate = 0.2m, Status = EntityStatus.Active });
        var method = await EntityStore.InsertAsync(new ShippingMethod { AccountId = account.Id, Status = EntityStatus.Active });
        await EntityStore.InsertAsync(new ShippingRate { ShippingMethodId = method.Id, Rate = 5, TaxRate = 0.2m, Status = EntityStatus.Active,
            RateCalculationType = ShippingRateCalculationType.FixedWithAllOrder });
        // The request item sets no name or SKU, so the values asserted next can only come from the
        // catalogue product.
        var quote = await SalesQuoteManager.CreateNewQuoteAsync(new CheckoutData<QuoteItem, QuoteItemCollection>
        {
            AccountId = account.Id, CustomerId = 9, SalesChannelId = 3, CurrencyId = currency.Id, BusinessName = "Fay Ltd",
            ShippingMethodId = method.Id, ShippingAddressCountryId = 44, Items = [new QuoteItem { ProductId = product.Id, Quantity = 3, UnitPriceExclTax = 10 }]
        });
        Assert.True(quote.Id > 0);
        Assert.Equal(("Mug", "SH", EntityStatus.Submitted), (quote.QuoteItems[0].ItemName, quote.QuoteItems[0].ProductSku, quote.Status));
        // Worked totals: 3 units at 10 give 30 net, and 20% of 30 is 6. The fixed whole-order
        // shipping rate gives 5 net, and 20% of 5 is 1.
        Assert.Equal((30m, 6m, 5m, 1m, 1m), (quote.ItemsSubtotalExclTax, quote.ItemsSubtotalTax, quote.ShippingCostExclTax, quote.ShippingCostTax, quote.CurrencyRateToBaseCurrency));
        Assert.Equal(("EUR", "€"), (quote.CurrencyThreeLetterCode, quote.CurrencyDisplay));
        // The expected direct path is built from the product's account id, product id and the
        // uploaded file name.
        Assert.Equal((picture.FileItemId, $"accounts/{product.AccountId}/products/{product.Id}/mug.png"),
            (quote.QuoteItems[0].DefaultPictureFileItemId, quote.QuoteItems[0].DefaultPictureDirectAccessPath));
        Assert.Contains(chat.Bodies, b => b.Contains($"Quote Id {quote.Id} - from Fay Ltd"));
        var percent = await EntityStore.InsertAsync(new ShippingMethod { AccountId = account.Id, Status = EntityStatus.Active });
        await EntityStore.InsertAsync(new ShippingRate { ShippingMethodId = percent.Id, Rate = 0.1m, RateCurrencyExchangeRateToBase = 2, Status = EntityStatus.Active,
            RateCalculationType = ShippingRateCalculationType.PercentageWithAllOrder });
        // The test expects 3, which is 10% of the 30 subtotal, so the exchange factor of 2 on that
        // rate does not change the result.
        Assert.Equal(3m, (await SalesQuoteManager.RecalculateSalesQuoteAsync(quote, account.Id, currency.Id, 9, 0, 3, 0, shippingCountryId: 44, shippingMethodId: percent.Id)).ShippingCostExclTax);
        // A bare quote with no items, currency or shipping method gives null instead of a saved
        // quote.
        Assert.Null(await SalesQuoteManager.CreateNewQuoteAsync(new Quote { AccountId = account.Id, CustomerId = 9, SalesChannelId = 3 }));
    }
}
