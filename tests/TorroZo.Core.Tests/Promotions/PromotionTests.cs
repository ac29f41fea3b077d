/*
 * Exercises the promotion managers against the data store: storing and querying promotions,
 * criteria and codes, working out which criteria apply to a site, a date and a customer's order
 * history, and pricing orders and items with them. Each test uses its own account id from
 * TestHost.NewId, so account-filtered queries see only the rows that test creates. NewAsync is the
 * shared setup: it stores a promotion and then a criterion pointing at it, and most assertions
 * read the criterion rather than the promotion.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Entities;
using TorroZo.Common.Promotions;
using TorroZo.Common.Products;
using TorroZo.Common.Sales;
using TorroZo.Core.Promotions;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Promotions;

public class PromotionTests
{
    /// <summary>
    /// Stores an active 10% order-total-discount promotion, then an active criterion linked to it
    /// by PromotionId. The optional set callback edits the criterion before it is stored, so its
    /// changes are persisted. The tuple holds the stored promotion and the stored criterion.
    /// </summary>
    private static async Task<(Promotion, PromotionCriterion)> NewAsync(long account, Action<PromotionCriterion> set = null, bool requireCode = false)
    {
        var promotion = await PromotionManager.CreatePromotion(new Promotion
        {
            AccountId = account, Name = "Spring", Status = EntityStatus.Active, PromotionType = PromotionType.OrderTotalDiscount,
            DiscountType = DiscountType.Percentage, Discount = 0.1m, RequirePromotionCode = requireCode
        });
        var criterion = new PromotionCriterion { PromotionId = promotion.Id, Status = EntityStatus.Active };
        set?.Invoke(criterion);
        return (promotion, await PromotionCriterionManager.CreatePromotionCriterion(criterion));
    }

    [Fact]
    public async Task PromotionsCriteriaAndCodesAreKept()
    {
        var account = TestHost.NewId();
        var (promotion, criterion) = await NewAsync(account, requireCode: true);
        promotion.Name = "Summer";
        Assert.Equal("Summer", (await PromotionManager.UpdatePromotion(promotion)).Name);
        Assert.Equal("Summer", Assert.Single(await PromotionManager.GetPromotionsAsync(new PromotionFilter { AccountId = account })).Name);
        Assert.Equal(promotion.Id, (await PromotionManager.GetPromotionAsync(promotion.Id)).Id);
        // A filter without an AccountId is expected to return nothing, not every promotion in the
        // store.
        Assert.Empty(await PromotionManager.GetPromotionsAsync(new PromotionFilter()));

        var stored = await PromotionCriterionManager.GetPromotionCriterionAsync(criterion.Id);
        // The criterion was created with only PromotionId and Status, so these values must come
        // from its parent promotion when it is read back.
        Assert.Equal((PromotionType.OrderTotalDiscount, 0.1m, true), (stored.PromotionType, stored.Discount, stored.RequirePromotionCode));
        stored.MinimumOrderValue = 50;
        await PromotionCriterionManager.UpdatePromotionCriterion(stored);
        Assert.Equal(50, Assert.Single(await PromotionCriterionManager.GetPromotionCriteriaByAccountAsync(account)).MinimumOrderValue);
        Assert.Single(await PromotionCriterionManager.GetPromotionCriteriaAsync(new PromotionCriterionFilter { PromotionId = promotion.Id }));

        var code = await PromotionCodeManager.CreatePromotionCode(new PromotionCode { AccountId = account, PromotionId = promotion.Id, Code = "SAVE10", Status = EntityStatus.Active });
        await PromotionCodeManager.CreatePromotionCode(new PromotionCode { AccountId = account, PromotionId = promotion.Id, Code = "OLD", Status = EntityStatus.Active, ValidToUtc = DateTime.UtcNow.AddDays(-1) });
        // Of the three codes asked for, OLD expired yesterday and NOPE was never stored, so only
        // SAVE10 is expected back.
        Assert.Equal("SAVE10", Assert.Single(await PromotionCodeManager.GetValidPromotionCodesAsync(account, ["SAVE10", "OLD", "NOPE"], 3, 4)).Code);
        // Listing by account does not filter on dates, so the expired OLD code is counted as well.
        Assert.Equal(2, (await PromotionCodeManager.GetPromotionCodesAsync(new PromotionCodeFilter { AccountId = account })).Count);
        code.SiteId = 9;
        await PromotionCodeManager.UpdatePromotionCode(code);
        // Once SAVE10 carries SiteId 9, the same lookup passed 3 finds nothing, so the code's site
        // is expected to be checked against that argument.
        Assert.Empty(await PromotionCodeManager.GetValidPromotionCodesAsync(account, ["SAVE10"], 3));
        Assert.Equal(9, (await PromotionCodeManager.GetPromotionCodeAsync(code.Id)).SiteId);
        Assert.True(await PromotionCodeManager.DeletePromotionCodeAsync(code.Id));
        Assert.True(await PromotionCriterionManager.DeletePromotionCriterionAsync(criterion.Id));
    }

    [Fact]
    public async Task AvailableCriteriaFollowSiteDatesAndOrderHistory()
    {
        var account = TestHost.NewId();
        // Four criteria are set up: open has no limits, one is tied to site 8, ended belongs to a
        // promotion whose end date is yesterday, and loyal needs at least two past orders from the
        // customer.
        var (_, open) = await NewAsync(account);
        await NewAsync(account, c => c.AssociatedSiteId = 8);
        var (ended, _) = await NewAsync(account);
        ended.PromotionEndOnUtc = DateTime.UtcNow.AddDays(-1);
        await PromotionManager.UpdatePromotion(ended);
        var (_, loyal) = await NewAsync(account, c => { c.HistoryOrderLookupRequired = true; c.MinimumHistoryOrderCount = 2; });
        var customer = TestHost.NewId();
        // The customer starts with one order, one short of loyal's MinimumHistoryOrderCount of 2.
        await EntityStore.InsertAsync(new SalesOrder { AccountId = account, CustomerId = customer, OrderTotalExclTax = 40, CreatedOnUtc = DateTime.UtcNow });

        var tenant = new TorroZoAccount { Id = account };
        // Only open qualifies: the site-8 criterion is asked about with 1, ended is past its end
        // date, and loyal sees only one order.
        Assert.Equal([open.Id], (await PromotionManager.GetAvailablePromotionCriteriaAsync(tenant, 1, 0, customer)).Select(c => c.Id));
        await EntityStore.InsertAsync(new SalesOrder { AccountId = account, CustomerId = customer, OrderTotalExclTax = 60, CreatedOnUtc = DateTime.UtcNow });
        // With a second order the count reaches 2 and loyal joins; Assert.Equal compares in
        // sequence, so open must come before loyal.
        Assert.Equal([open.Id, loyal.Id], (await PromotionManager.GetAvailablePromotionCriteriaAsync(tenant, 1, 0, customer)).Select(c => c.Id));
        // Without a customer id no order history can be counted, so loyal drops out again.
        Assert.Equal([open.Id], (await PromotionManager.GetAvailablePromotionCriteriaAsync(tenant, 1)).Select(c => c.Id));
        // A null account is expected to yield an empty result rather than throw.
        Assert.Empty(await PromotionManager.GetAvailablePromotionCriteriaAsync(null));
    }

    [Fact]
    public async Task OrderDiscountNeedsItsCodeAndCustomerGroup()
    {
        var account = TestHost.NewId();
        var customer = TestHost.NewId();
        var group = await EntityStore.InsertAsync(new EntityCategory { AccountId = account, EntityType = EntityType.Customer, Status = EntityStatus.Active, EntityIds = [customer] });
        var (promotion, _) = await NewAsync(account, c => c.AssociatedCustomerGroupId = group.Id, requireCode: true);
        var criteria = await PromotionCriterionManager.GetPromotionCriteriaByAccountAsync(account);
        var order = new SalesOrder { CustomerId = customer, ItemsSubtotalExclTax = 100, ItemsSubtotalTax = 20, OrderItems = [new SalesOrderItem { Quantity = 1 }] };
        // Code X was never stored, so the calculation is expected to accept a supplied code by its
        // PromotionId alone.
        var codes = new PromotionCodeCollection { new() { PromotionId = promotion.Id, Code = "X" } };

        // 10% of the 100 subtotal gives 10, and 10% of the 20 tax gives 2.
        var discount = await order.CalculateDiscountAsync(criteria, PromotionType.OrderTotal, codes);
        Assert.Equal((10m, 2m), (discount.AmountExclTax, discount.AmountTax));
        // Without codes, the promotion that requires one gives no discount.
        Assert.Equal(0, (await order.CalculateDiscountAsync(criteria, PromotionType.OrderTotalDiscount)).AmountExclTax);
        order.CustomerId = TestHost.NewId();
        // A customer outside the group gets nothing, even with the code.
        Assert.Equal(0, (await order.CalculateDiscountAsync(criteria, PromotionType.OrderTotalDiscount, codes)).AmountExclTax);

        var mix = new PromotionCriterion { Id = 1, PromotionType = PromotionType.ProductsMix, DiscountType = DiscountType.FixedValue, Discount = 2, MinimumItemQuantity = 3, AssociatedProductId = 5 };
        var product = new Product { Id = 5, CurrentUnitPrice = new TierPrice() };
        // A fixed 2 off applies from 3 items, so adding 2 leaves the price of 10 unchanged, while
        // adding 4 gives 10 - 2 = 8.
        Assert.Equal(10, await mix.GetDiscountedPriceAsync(new TorroZoAccount { Id = account }, 10, null, itemOrderQuantityToAdd: 2, forProductNotInOrder: product));
        Assert.Equal(8, await mix.GetDiscountedPriceAsync(new TorroZoAccount { Id = account }, 10, null, itemOrderQuantityToAdd: 4, forProductNotInOrder: product));
        mix.MaximumItemQuantity = 5;
        // With a maximum of 5, both ends of the 3 to 5 range still give 8, so both bounds are
        // inclusive.
        foreach (var quantity in new[] { 3m, 5 })
            Assert.Equal(8, await mix.GetDiscountedPriceAsync(new TorroZoAccount { Id = account }, 10, null, itemOrderQuantityToAdd: quantity, forProductNotInOrder: product));
        var voucher = new PromotionCriterion { Id = 2, PromotionId = promotion.Id, PromotionType = PromotionType.GiftCardOrVoucher };
        // A gift card or voucher criterion leaves the unit price of 10 as it is, even with a null
        // account.
        Assert.Equal(10, await voucher.GetDiscountedPriceAsync(null, 10, null));

        PromotionCriterion Criterion(PromotionType type, DiscountType discountType, decimal value) =>
            new() { PromotionType = type, Status = EntityStatus.Active, DiscountType = discountType, Discount = value };
        order.ShippingCostExclTax = 10;
        // Two fixed order discounts of 5 and 15 give 15, not 20: the largest one is taken, not
        // their sum.
        Assert.Equal(15, (await order.RecalculateOrderLevelDiscountAsync(null, [Criterion(PromotionType.OrderTotalDiscount, DiscountType.FixedValue, 5),
            Criterion(PromotionType.OrderTotalDiscount, DiscountType.FixedValue, 15)])).AmountExclTax);
        // On shipping of 10, a fixed 3 loses to 50%, which is 5.
        Assert.Equal(5, (await order.RecalculateShippingCostDiscountAsync(null, [Criterion(PromotionType.FreeShipping, DiscountType.FixedValue, 3),
            Criterion(PromotionType.FreeShipping, DiscountType.Percentage, 0.5m)])).AmountExclTax);
    }

    [Fact]
    public async Task OrderValueLimitsGateTheDiscount()
    {
        // The fixed 2 off applies only while the order subtotal lies between MinimumOrderValue 50
        // and MaximumOrderValue 500.
        var mix = new PromotionCriterion { Id = 1, PromotionType = PromotionType.ProductsMix, DiscountType = DiscountType.FixedValue, Discount = 2,
            AssociatedProductId = 5, MinimumOrderValue = 50, MaximumOrderValue = 500 };
        var product = new Product { Id = 5, CurrentUnitPrice = new TierPrice() };
        Task<decimal> PriceAsync(decimal subtotal) => mix.GetDiscountedPriceAsync(new TorroZoAccount(), 10, null,
            new SalesOrder { ItemsSubtotalExclTax = subtotal }, forProductNotInOrder: product);
        // 100 lies within 50 to 500, so 10 becomes 8; a subtotal of 20 (below) or 600 (above)
        // leaves 10.
        Assert.Equal(8, await PriceAsync(100));
        Assert.Equal(10, await PriceAsync(20));
        Assert.Equal(10, await PriceAsync(600));
    }

}
