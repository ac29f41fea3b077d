/*
 * Prices and stores sales quotes. RecalculateSalesQuoteAsync fills a quote's currency details from
 * the account's currencies and refreshes each item from its site product. It then sums the item
 * subtotals and sets shipping cost and tax from the first matching shipping rate. The checkout
 * overload of CreateNewQuoteAsync builds a quote from checkout data, recalculates it, and passes
 * it to the Sales.Quote overload, which checks it before handing it to the data-layer command. A
 * webhook message is sent only once a stored quote comes back with an Id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TorroZo.Common.Sales;
using Quote = TorroZo.Common.Sales.Quote;

namespace TorroZo.Core.Sales;

public class SalesQuoteManager
{
    /// <summary>
    /// Works on the quote passed in and returns it, or null when the account, currency or sales
    /// channel is missing or the currency is not one of the account's currencies. Items whose
    /// product is not found keep their previous names and subtotals, and those subtotals still
    /// count toward the quote totals.
    /// </summary>
    public static async
        Task<Quote?> RecalculateSalesQuoteAsync (Quote salesQuote,
            long accountId, long currencyId, long customerId, long customerContactId, long salesChannelId, long siteId,
            long billingCountryId = 0, long shippingCountryId = 0, long shippingMethodId = 0, string? shippingPostcode = null,
            long paymentSolutionId = 0, long inventoryLocationId = 0,
            long shippingAddressId = 0, long billingAddressId = 0)
    {
        if (accountId <= 0 || currencyId <= 0 || salesChannelId <= 0)
        {
            return null;
        }

        var quote = salesQuote;
        quote.CurrencyId = currencyId > 0 ? currencyId : quote.CurrencyId;
        var accountCurrencyList = await Currencies.CurrencyManager.GetAccountCurrenciesAsync(accountId, true);
        var currency = accountCurrencyList?.FirstOrDefault(item => item.Id == quote.CurrencyId);
        // The currency must belong to the account, because every later conversion divides by its
        // ExchangeRateToBaseCurrency.
        if (!(currency?.Id > 0))
        {
            return null;
        }
        quote.BaseCurrencyId = currency.BaseCurrencyId;
        quote.BaseCurrencyDisplay = currency.BaseCurrencyDisplay;
        quote.CurrencyRateToBaseCurrency = currency.ExchangeRateToBaseCurrency;
        quote.CurrencyDisplay = currency.Display;
        quote.CurrencyThreeLetterCode = currency.ThreeLetterCode;
        foreach (var item in quote.QuoteItems)
        {
            var product = await Sites.OSiteProductManager.GetSiteProductAsync(new Common.Sites.SiteProductSearchQuery
                { ProductId = item.ProductId, ProductVariantId = item.ProductVariantId });
            if (product?.Id > 0)
            {
                item.ItemName = product.Name;
                item.ProductSku = product.Sku;
                // Subtotals are rebuilt from quantity and unit price. For example, quantity 3 at
                // 10.00 gives 30.00, and a tax rate of 0.2 then gives SubtotalTax 6.00. The rate
                // comes from the product for the shipping country.
                item.SubtotalExclTax = item.Quantity * item.UnitPriceExclTax;
                item.SubtotalTax = item.SubtotalExclTax *
                    await product.GetProductTaxRateAsync(new Common.Accounts.TorroZoAccount { Id = accountId }, shippingCountryId);
                // Resolve measure unit data if a custom measure unit is selected
                if (item.MeasureUnitId > 0)
                {
                    var measureUnitData = await Inventory.ProductMeasureUnitManager
                        .GetUnitAsync(productId: item.ProductId, unitId: item.MeasureUnitId);
                    // Unit details are copied only when the returned unit's Id matches the
                    // requested one, so a missing or mismatched unit leaves the item's unit fields
                    // as they were.
                    if (measureUnitData?.Id == item.MeasureUnitId)
                    {
                        item.MeasureUnitName = measureUnitData.Name;
                        item.BaseMeasureUnitId = measureUnitData.BaseMeasureUnitId;
                        item.MeasureVolumeInBaseUnit = measureUnitData.VolumeToBaseUnit;
                    }
                }
                item.ProductVariantSku = product.DefaultVariantSku;
                item.ProductVariantName = product.DefaultVariantName;
                item.DefaultPictureDirectAccessPath = product.DefaultPictureDirectAccessPath;
                item.DefaultPictureDirectAccessDomain = product.DefaultPictureDirectAccessDomain;
                item.DefaultPictureFileItemId = product.DefaultPictureFileItemId;
            }
        }

        // Sums the item subtotals. The percentage shipping case below reads ItemsSubtotalExclTax,
        // so it must be set before shipping is priced.
        quote.ItemsSubtotalExclTax = quote.QuoteItems.Sum (item => item.SubtotalExclTax);
        quote.ItemsSubtotalTax = quote.QuoteItems.Sum (item => item.SubtotalTax);
        // A zero argument keeps the method already on the quote, so recalculating an existing
        // quote without these ids still prices shipping.
        quote.ShippingMethodId = shippingMethodId > 0 ? shippingMethodId : quote.ShippingMethodId;
        quote.PaymentSolutionId = paymentSolutionId > 0 ? paymentSolutionId : quote.PaymentSolutionId;
        // Shipping cost and shipping tax change only when a method is set and at least one rate is
        // returned. Otherwise they keep their earlier values.
        if (quote.ShippingMethodId > 0)
        {
            var shippingRateList = await TorroZo.Core.Shippings.ShippingRateManager
                .GetShippingRatesAsync (0, 0, accountId: quote.AccountId,
                    shippingMethodId: quote.ShippingMethodId,
                    countryId: shippingCountryId,
                    shippingPostcode: shippingPostcode
                );
            if (shippingRateList?.Count > 0)
            {
                // Only the first rate in the list is used.
                var shippingRate = shippingRateList.FirstOrDefault();
                switch (shippingRate.RateCalculationType)
                {
                    // Converts the flat rate into the quote currency through the base currency.
                    // For example, rate 10 with a rate-currency factor of 1.0 and a quote-currency
                    // factor of 0.5 gives 10 × 1.0 / 0.5 = 20.
                    case Common.Shipping.ShippingRateCalculationType.FixedWithAllOrder
                        : quote.ShippingCostExclTax = shippingRate.Rate *
                                                      shippingRate.RateCurrencyExchangeRateToBase /
                                                      currency.ExchangeRateToBaseCurrency;
                        break;
                    // Rate is applied as a fraction of the item subtotal, so 0.05 on a 200
                    // subtotal gives 10. Both enum values take this same path.
                    case Common.Shipping.ShippingRateCalculationType.PercentageWithAllOrder
                    or Common.Shipping.ShippingRateCalculationType.FixedPercentageOrOrder:
                        // A percentage of the subtotal is already in the quote's currency.
                        quote.ShippingCostExclTax = quote.ItemsSubtotalExclTax *
                                                    shippingRate.Rate;
                        break;
                    case Common.Shipping.ShippingRateCalculationType.FixedWithQuantity:
                        // Charges the converted rate once per unit across all items. For example,
                        // quantities 2 and 3 at rate 4 with equal factors give 20. A null item
                        // collection gives 0.
                        quote.ShippingCostExclTax = quote.QuoteItems?.Sum(item => item.Quantity) *
                            shippingRate.Rate *
                            shippingRate.RateCurrencyExchangeRateToBase /
                            currency.ExchangeRateToBaseCurrency ?? 0;
                        break;
                    case Common.Shipping.ShippingRateCalculationType.Dimensional:
                        throw new NotImplementedException();
                    case Common.Shipping.ShippingRateCalculationType.Weight:
                        throw new NotImplementedException();
                    default:
                        throw new ArgumentOutOfRangeException();
                }

                // Calculate Shipping Tax
                quote.ShippingCostTax = quote.ShippingCostExclTax * shippingRate.TaxRate;
            }
        }

        return quote;
    }


    /// <summary>
    /// Hands the quote to the data-layer command only when the customer, account and sales channel
    /// ids are positive and there is at least one item. Otherwise it returns a completed task with
    /// null. A null quote, as returned by a failed recalculation, also ends in null.
    /// </summary>
    public static Task<Quote?> CreateNewQuoteAsync(Quote salesQuote, TorroZo.Common.Customers.Customer?   newCustomer = null,
        TorroZo.Common.Addresses.Address? newBillingAddress  = null,
        TorroZo.Common.Addresses.Address? newShippingAddress = null)
    {
        // Minimum check for salesQuote
        if (salesQuote?.CustomerId > 0 && salesQuote.AccountId > 0 && salesQuote.SalesChannelId > 0)
        {
            if (salesQuote.QuoteItems?.Count > 0)
            {
                return Data.Sales.SalesQuoteCommand.CreateNewQuoteAsync(salesQuote, newCustomer,
                    newBillingAddress, newShippingAddress);
            }
        }

        return Task.FromResult<Quote>(null);
    }

    /// <summary>
    /// Needs positive customer and account ids, at least one item and a sales channel. Otherwise it
    /// returns null without storing anything.
    /// </summary>
    public static async
        Task<Quote?> CreateNewQuoteAsync(CheckoutData<QuoteItem, QuoteItemCollection> quoteData)
    {
        if (quoteData?.CustomerId > 0 && quoteData.AccountId > 0)
        {
            if (quoteData.Items?.Count > 0)
            {
                if (quoteData.SalesChannelId > 0)
                {
                    // New quotes start as Submitted with a UTC creation time. The checkout's
                    // customer user is recorded as the creating operator.
                    var quote = new Quote
                    {
                        QuoteItems = quoteData.Items,
                        AccountId = quoteData.AccountId,
                        SalesChannelId = quoteData.SalesChannelId,
                        BillingAddressId = quoteData.BillingAddressId,
                        Status = EntityStatus.Submitted,
                        CurrencyId = quoteData.CurrencyId,
                        CustomerId = quoteData.CustomerId,
                        CustomerName = quoteData.BusinessName,
                        CustomerEmail = quoteData.PrimaryEmail,
                        CreatedOnUtc = DateTime.UtcNow,
                        PaymentMethodId = quoteData.PaymentMethodId,
                        ShippingMethodId = quoteData.ShippingMethodId,
                        PaymentSolutionId = quoteData.PaymentSolutionId,
                        ShippingAddressId = quoteData.ShippingAddressId,
                        CustomerPhoneNumber = quoteData.ContactPhoneNumber,
                        CreatedByOperatorUserId = quoteData.CustomerUserId
                    };
                    // Recalculation must run before storing, so that totals, currency details and
                    // shipping are filled in. If it returns null, the store call below also yields
                    // null.
                    quote = await RecalculateSalesQuoteAsync(salesQuote: quote,
                        accountId: quoteData.AccountId,
                        currencyId: quoteData.CurrencyId,
                        customerId: quoteData.CustomerId,
                        customerContactId: quoteData.CustomerContactId,
                        salesChannelId: quoteData.SalesChannelId,
                        siteId: quoteData.SiteId,
                        billingCountryId: quoteData.BillingAddressCountryId,
                        shippingCountryId: quoteData.ShippingAddressCountryId,
                        shippingMethodId: quoteData.ShippingMethodId,
                        shippingPostcode: quoteData.ShippingAddressPostcode,
                        paymentSolutionId: quoteData.PaymentSolutionId,
                        inventoryLocationId: 0,
                        shippingAddressId: 0,
                        billingAddressId: 0
                    );
                    quote = await CreateNewQuoteAsync(salesQuote: quote);
                    // A positive Id shows the quote was stored, so only then is the notification
                    // sent.
                    if (quote?.Id > 0)
                    {
                        // Send Notification For New Quote
                        await SlackWebhook.TorroZoWebhook.SendAsync($"New Quote Received. Quote Id {quote.Id} - from {quote.CustomerName}", accountId: quote.AccountId);
                    }
                    // The returned quote is null if recalculation or storing failed.
                    return quote;
                }
            }
        }

        return null;
    }
}
