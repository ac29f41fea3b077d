/*
 * Runs a full order calculation against stored products, stock, tax rates, shipping rates and
 * promotions, and checks each total it produces. The calculation cuts or drops items by stock and
 * taxes the rest by the shipping country. It then picks shipping and applies promotions and coupon
 * codes. It returns the priced order with lists of changed and removed items, and leaves the input
 * items as they were.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Addresses;
using TorroZo.Common.Customers;
using TorroZo.Common.Inventory;
using TorroZo.Common.Products;
using TorroZo.Common.Promotions;
using TorroZo.Common.Sales;
using TorroZo.Common.Shipping;
using TorroZo.Common.Taxes;
using TorroZo.Core.Promotions;
using TorroZo.Core.Sales;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Sales;

public class SalesOrderCalculationTests
{
    /// <summary>
    /// Stores an active percentage promotion of the given type with one active criterion; a code is
    /// stored and required only when one is passed.
    /// </summary>
    private static async Task PromoteAsync(long account, PromotionType type, decimal discount, string code = null)
    {
        var promotion = await PromotionManager.CreatePromotion(new Promotion { AccountId = account, Name = $"{type}", Status = EntityStatus.Active,
            PromotionType = type, DiscountType = DiscountType.Percentage, Discount = discount, RequirePromotionCode = code != null });
        await PromotionCriterionManager.CreatePromotionCriterion(new PromotionCriterion { PromotionId = promotion.Id, Status = EntityStatus.Active });
        if (code != null)
            await PromotionCodeManager.CreatePromotionCode(new PromotionCode { AccountId = account, PromotionId = promotion.Id, Code = code, Status = EntityStatus.Active });
    }

    [Fact]
    public async Task OrderIsLimitedToStockTaxedShippedDiscountedAndTotalled()
    {
        var account = await EntityStore.InsertAsync(new TorroZoAccount { Name = "Calc", DefaultCountryId = 44 });
        Task<Product> ProductAsync(bool stock, bool outOfStock) => EntityStore.InsertAsync(new Product { AccountId = account.Id, TaxCategoryId = 4,
            StockControlEnabled = stock, ForceOutOfStock = outOfStock, Status = EntityStatus.Active });
        // limited has stock control with a stock of 3, plain has no stock control, and gone is
        // forced out of stock.
        var (limited, plain, gone) = (await ProductAsync(true, false), await ProductAsync(false, false), await ProductAsync(false, true));
        // forced is a variant of plain that is out of stock; the other variant can still be
        // ordered.
        var forced = await EntityStore.InsertAsync(new ProductVariant { ProductId = plain.Id, Status = EntityStatus.Active, ForceOutOfStock = true });
        await EntityStore.InsertAsync(new ProductVariant { ProductId = plain.Id, Status = EntityStatus.Active });
        await EntityStore.InsertAsync(new ProductStock { AccountId = account.Id, ProductId = limited.Id, Volume = 3 });
        await EntityStore.InsertAsync(new TaxRate { AccountId = account.Id, CountryId = 44, TaxCategoryId = 4, Rate = 0.2m, Status = EntityStatus.Active });
        var method = await EntityStore.InsertAsync(new ShippingMethod { AccountId = account.Id, Status = EntityStatus.Active });
        await EntityStore.InsertAsync(new ShippingRate { ShippingMethodId = method.Id, Rate = 5, TaxRate = 0.2m, Status = EntityStatus.Active,
            RateCalculationType = ShippingRateCalculationType.FixedWithAllOrder });
        // The 10% order discount needs no code, while free shipping at 100% needs SHIPFREE.
        await PromoteAsync(account.Id, PromotionType.OrderTotalDiscount, 0.1m);
        await PromoteAsync(account.Id, PromotionType.FreeShipping, 1, "SHIPFREE");
        var customer = await EntityStore.InsertAsync(new Customer { OwnerAccountId = account.Id, Name = "Gus", BusinessTaxNumber = "GB1" });
        var order = new SalesOrder { AccountId = account.Id, CurrencyId = 1, CustomerId = customer.Id, AppliedCouponCodes = ["SHIPFREE", "NOPE"],
            OrderItems = [
                new SalesOrderItem { Id = 1, ProductId = limited.Id, Quantity = 5, UnitPriceExclTax = 10, SubtotalExclTax = 50 },
                new SalesOrderItem { Id = 2, ProductId = plain.Id, Quantity = 1, UnitPriceExclTax = 20, SubtotalExclTax = 20 },
                new SalesOrderItem { Id = 3, ProductId = gone.Id, Quantity = 1, UnitPriceExclTax = 9, SubtotalExclTax = 9 },
                new SalesOrderItem { Id = 4, ProductId = plain.Id, ProductVariantId = forced.Id, Quantity = 1, UnitPriceExclTax = 9, SubtotalExclTax = 9 }] };
        // Country 44 matches the stored tax rate, so items are taxed at 20%.
        var shipTo = new Address { CountryId = 44, ZipPostcode = "N1" };

        var result = await SalesOrderManager.CalculateSalesOrderAsync(order, shippingAddress: shipTo);
        var calculated = result.Order;
        // Item 1 asks for 5, but only 3 are in stock, so it is cut to 3.
        Assert.Equal(3, Assert.Single(result.UpdatedOrderItems).Quantity);
        // Item 3 is forced out of stock and item 4 is a forced-out variant, so both are dropped.
        Assert.Equal([3L, 4L], result.RemovedOrderItems.Select(i => i.Id));
        // The input order keeps its quantity of 5; only the returned order is changed.
        Assert.Equal(5, order.OrderItems[0].Quantity);
        // 3 × 10 + 20 = 50, taxed at 20% to give 10.
        Assert.Equal((50m, 10m), (calculated.ItemsSubtotalExclTax, calculated.ItemsSubtotalTax));
        Assert.Equal(method.Id, Assert.Single(result.EligibleShippingMethods).Id);
        Assert.Equal((method.Id, 5m, 1m), (calculated.ShippingMethodId, calculated.ShippingCostExclTax, calculated.ShippingCostTax));
        // 10% of 50 and of 10 gives 5 and 1; SHIPFREE removes all of the 5 shipping and its 1 tax.
        Assert.Equal((5m, 1m, 5m, 1m), (calculated.OrderLevelDiscountExclTax, calculated.OrderLevelDiscountTax,
            calculated.ShippingCostDiscountExclTax, calculated.ShippingCostDiscountTax));
        // NOPE matches no code and is dropped.
        Assert.Equal(["SHIPFREE"], calculated.AppliedCouponCodes);
        // 50 + 5 − 5 − 5 = 45 and 10 + 1 − 1 − 1 = 9; the VAT number comes from the customer.
        Assert.Equal((45m, 9m, "GB1"), (calculated.OrderTotalExclTax, calculated.OrderTotalTax, calculated.CustomerVatNumber));
        foreach (var item in order.OrderItems) item.Id = 0;
        // With item ids cleared, the returned order itself lists only the two products left after
        // the stock checks.
        Assert.Equal([limited.Id, plain.Id], (await SalesOrderManager.CalculateSalesOrderAsync(order, shippingAddress: shipTo)).Order.OrderItems.Select(i => i.ProductId));

        customer.EuTaxReverseChargeAllowed = true;
        await EntityStore.UpdateAsync(customer);
        // Once reverse charge is allowed for the customer, item tax falls to 0.
        Assert.Equal(0, (await SalesOrderManager.CalculateSalesOrderAsync(order, shippingAddress: shipTo)).Order.ItemsSubtotalTax);
    }
}
