/*
 * Works out the display price of a product for an account, and looks up tax rates for a product,
 * an order item or a variant. DisplayPriceAsync picks a base unit price (current, or previous
 * converted by exchange rates) and keeps the lowest promotion price. It multiplies by quantity,
 * then adds or removes tax using GetProductTaxRateAsync. Every tax lookup loads all of the
 * account's tax rates and matches them on country and tax category. Each returns 0 when nothing
 * matches.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using TorroZo.Common.Accounts;
using TorroZo.Common.Products;
using TorroZo.Common.Promotions;
using TorroZo.Common.Sales;
using TorroZo.Core.Products;
using TorroZo.Core.Promotions;
using TorroZo.Core.Taxes;

namespace TorroZo.Core;

public static class ProductExtension
{
    /// <summary>
    /// Passing usePreviousPrice may change the product, because a missing previous price gets
    /// filled in from the current one.
    /// </summary>
    public static async Task<decimal> DisplayPriceAsync(this Product product,
        TorroZoAccount account,
        PromotionCriterionCollection availablePromotionCriteria,
        long variantId = 0,
        bool applyPromotionRules = true,
        bool usePreviousPrice = false,
        decimal itemOrderQuantity = 1,
        decimal itemOrderQuantityVolumeInBaseUnit = 0,
        decimal? orderValue = null,
        PromotionCriterionCollection applyingCriteria = null,
        long taxCountryId = 0)
    {
        var priceCalculationMethod = account?.ProductPriceVatCalculationType ?? PriceVatCalculationType.NotSet;
        // Only the TaxExcludedPrice mode sends the price down the add-tax branch. Any other set
        // mode removes tax, and NotSet leaves the price untaxed.
        var productAccountHaveVat = account?.ProductPriceVatCalculationType == PriceVatCalculationType.TaxExcludedPrice;

        // A non-positive volume falls back to the current price's unit-to-base volume, which the
        // promotions then use.
        if (itemOrderQuantityVolumeInBaseUnit <= 0)
        {
            itemOrderQuantityVolumeInBaseUnit = product.CurrentUnitPrice.MeasureUnitVolumeToBaseUnit;
        }

        // Promotions never apply to a previous price.
        if (usePreviousPrice)
        {
            applyPromotionRules = false;
        }

        // This must run before the base price is read, so that the previous price exists and is
        // positive.
        if (usePreviousPrice
            && product.PreviousUnitPrice is null or { UnitPrice: <= 0 })
        {
            product.AssignCurrentPriceAsPreviousPrice();
        }

        // A previous price is converted into the current price's currency. For example, 10 at rate
        // 2 with a current rate of 4 gives 10 × 2 / 4 = 5. A current rate of 0 is treated as 1,
        // and a null result becomes 0 below.
        var unitPriceToUseAsBase = usePreviousPrice
            ? (product.PreviousUnitPrice?.UnitPrice *
               product?.PreviousUnitPrice?.CurrencyExchangeRateToBaseCurrency) /
              (product?.CurrentUnitPrice?.CurrencyExchangeRateToBaseCurrency == 0
                  ? 1
                  : product?.CurrentUnitPrice?.CurrencyExchangeRateToBaseCurrency)
            : product?.CurrentUnitPrice?.UnitPrice;

        var priceToCompute = unitPriceToUseAsBase ?? 0;

        // Apply promotions
        if (applyPromotionRules)
        {
            var criteria = applyingCriteria;

            // Given criteria are used only when the list is non-empty. Otherwise they are fetched
            // for this account, product, variant, quantity and order value.
            if (!(criteria?.Count > 0))
            {
                criteria = await PromotionCriterionManager.GetPromotionCriteriaAsync(new PromotionCriterionFilter()
                {
                    AccountId = account.Id,
                    AssociatedProductId = product.Id,
                    AssociatedProductVariantId = variantId,
                    ItemOrderQuantity = itemOrderQuantity,
                    OrderValue = orderValue ?? 0
                });
            }

            if (criteria?.Count > 0)
            {
                // Each promotion is priced from the same undiscounted unit price, so discounts do
                // not stack. If the base is 100 and two promotions give 90 and 85, the result is
                // 85.
                var unitPriceToApplyPromotion = priceToCompute;

                foreach (var promotion in criteria)
                {
                    var discountPrice = await promotion.GetDiscountedPriceAsync(account,
                        unitPriceToApplyPromotion,
                        availablePromotionCriteria,
                        itemOrderQuantityToAdd: itemOrderQuantity,
                        itemOrderQuantityVolumeInBaseUnit: itemOrderQuantityVolumeInBaseUnit,
                        forProductNotInOrder: product);

                    if (discountPrice < priceToCompute)
                    {
                        priceToCompute = discountPrice;
                    }
                }
            }
        }

        // Quantity is applied after promotions, so the promotions work on a unit price and the
        // result is a line total.
        priceToCompute *= itemOrderQuantity;

        // In the add-tax mode the total is returned as it is, without the rounding applied further
        // down.
        if (productAccountHaveVat)
        {
            if (priceCalculationMethod != PriceVatCalculationType.NotSet)
            {
                unitPriceToUseAsBase = priceToCompute;
                var productTaxRate = await product.GetProductTaxRateAsync(account, taxCountryId);
                // For example, a total of 200 with a rate of 0.2 gives 240.
                priceToCompute = unitPriceToUseAsBase.Value * (1 + productTaxRate);
            }

            return priceToCompute;
        }
        else
        {
            if (priceCalculationMethod != PriceVatCalculationType.NotSet)
            {
                unitPriceToUseAsBase = priceToCompute;
                var productTaxRate = await product.GetProductTaxRateAsync(account, taxCountryId);
                // For example, a total of 200 with a rate of 0.2 gives 166.666…, which rounds to
                // 166.67 with two currency decimals.
                priceToCompute = unitPriceToUseAsBase.Value / (1 + productTaxRate);
            }
        }

        return Math.Round(priceToCompute, account.CurrencyDecimals);
    }

    public static void AssignCurrentPriceAsPreviousPrice(this Product product)
    {
        // Products without a positive Id are left unchanged.
        if (product is { Id: > 0 })
        {
            // Round-tripping through JSON builds a new TierPrice from the current price, rather
            // than sharing the current object.
            product.PreviousUnitPrice = product.CurrentUnitPrice?.JsonSerialize()?.JsonDeserialize<TierPrice>();
        }
    }

    /// <summary>
    /// Gets the product (External) Tax Rate. The domestic tax rate (VAT etc) attached with the product's tax category.
    /// The tax country id is the country Id of tax rate configuration to check.
    /// It may change for the same tax just with different countries
    /// </summary>
    /// <param name="product">The Product to check</param>
    /// <param name="account">Platform owner account</param>
    /// <param name="taxCountryId">The country of the tax to use.</param>
    /// <returns>Tax Rate for the Product</returns>
    public static async Task<decimal> GetProductTaxRateAsync(this Product product, TorroZoAccount account,
        long taxCountryId = 0)
    {
        // A null product or one with a non-positive Id gets a rate of 0 without loading any rates.
        if (product?.Id > 0)
        {
            var taxRates = await TaxManager.GetTaxRatesAsync(0, 0, accountId: account.Id);
            // Without a country, no rate is picked, so the result is 0.
            if (taxCountryId > 0)
            {
                var taxRate = taxRates?.FirstOrDefault(item => item.CountryId == taxCountryId
                                                               && item.TaxCategoryId == product.TaxCategoryId);
                // A match without a positive Id also yields 0.
                if (taxRate is { Id: > 0 })
                {
                    return taxRate.Rate;
                }
            }
        }

        return 0;
    }

    /// <summary>
    /// Looks up the item's product to get its tax category. If the product is missing, no rate can
    /// match and the result is 0.
    /// </summary>
    public static async Task<decimal> GetProductTaxRateAsync(this SalesOrderItem orderItem, TorroZoAccount account,
        long taxCountryId = 0)
    {
        var product = await ProductManager.GetProductAsync(orderItem.ProductId);
        var taxRates = await TaxManager.GetTaxRatesAsync(0, 0, accountId: account.Id);
        if (taxCountryId > 0)
        {
            var taxRate = taxRates?.FirstOrDefault(item => item.CountryId == taxCountryId
                                                           && item.TaxCategoryId == product?.TaxCategoryId);
            if (taxRate is { Id: > 0 })
            {
                return taxRate.Rate;
            }
        }

        return 0;
    }

    /// <summary>
    /// Matches on the variant's own tax category, not its product's, and follows the same rules as
    /// the product overload.
    /// </summary>
    public static async Task<decimal> GetProductTaxRateAsync(this ProductVariant variant,
        TorroZoAccount account,
        long taxCountryId = 0)
    {
        if (variant?.Id > 0)
        {
            var taxRates = await TaxManager.GetTaxRatesAsync(0, 0, accountId: account.Id);
            if (taxCountryId > 0)
            {
                var taxRate = taxRates?.FirstOrDefault(item => item.CountryId == taxCountryId
                                                               && item.TaxCategoryId == variant.TaxCategoryId);
                if (taxRate is { Id: > 0 })
                {
                    return taxRate.Rate;
                }
            }
        }

        return 0;
    }
}
