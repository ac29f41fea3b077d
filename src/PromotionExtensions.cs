/*
 * Works out promotion discounts for sales orders. One method gives a single item's discounted
 * price under one criterion, and three methods give the best order-level, shipping or type-chosen
 * discount as an amount excluding VAT plus its VAT share. The three order methods filter criteria
 * by type, active status, line-count limits, order value and shipping method. They then skip any
 * criterion that needs a promotion code when no valid code carries its promotion id, and keep the
 * largest discount. Item pricing keeps the lower of the original and the discounted price, and
 * both paths turn a discount type and value into a price through GetCalculatedPrice.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common;
using TorroZo.Common.Entities;
using TorroZo.Common.Exceptions;
using TorroZo.Common.Products;
using TorroZo.Common.Promotions;
using TorroZo.Common.Sales;
using TorroZo.Core.Promotions;
using TorroZo.Data.Customers;

namespace TorroZo.Core;

public static class PromotionExtensions
{
    /// <summary>
    /// Calculates the discounted price of an item for the given promotion criterion
    /// </summary>
    public static async Task<decimal> GetDiscountedPriceAsync(this PromotionCriterion criterion,
        TorroZoAccount? account, decimal price,
        PromotionCriterionCollection? availablePromotionCriterion,
        SalesOrder? order = null, decimal itemOrderQuantityToAdd = 1, decimal itemOrderQuantityVolumeInBaseUnit = 1,
        Product? forProductNotInOrder = null,
        SalesOrderItem? forItemToAddToOrder = null,
        ProductVariant? forProductVariantNotInOrder = null,
        PromotionCodeCollection? validPromotionCodes = null)
    {
        var priceVatCalculationType = account?.ProductPriceVatCalculationType ??
                                      PriceVatCalculationType.ExcludingVat;
        // A null code list becomes empty, so the code check below treats it as having no codes.
        if (validPromotionCodes is null)
            validPromotionCodes = new();
        var newPrice = price;
        // A null criterion, or one without a positive id, returns the price unchanged.
        if (criterion is null || criterion.Id <= 0)
            return newPrice;
        // A code-only criterion applies only if some valid code has the same PromotionId;
        // otherwise the price is returned as given.
        if (criterion.RequirePromotionCode &&
            !(validPromotionCodes?.Count() > 0 && validPromotionCodes.Count(item => item.PromotionId == criterion.PromotionId) > 0))
            return newPrice;

        // Quantity limits are compared in base units: 3 items of volume 6 give 18, so a minimum of
        // 20 leaves the price unchanged. A limit of 0 or less is switched off.
        if ((criterion.MinimumItemQuantity > 0 &&
             criterion.MinimumItemQuantity >
             itemOrderQuantityToAdd * itemOrderQuantityVolumeInBaseUnit) ||
            (criterion.MaximumItemQuantity > 0 &&
             criterion.MaximumItemQuantity <
             itemOrderQuantityToAdd * itemOrderQuantityVolumeInBaseUnit))
            return newPrice;

        if (order is not null)
        {
            // Order value limits use the gross items subtotal (excluding tax plus tax). A shipping
            // clash counts only when both the criterion and the order name a positive method id.
            if ((criterion.MinimumOrderValue > decimal.Zero &&
                 criterion.MinimumOrderValue >
                 order.ItemsSubtotalExclTax + order.ItemsSubtotalTax) ||
                (criterion.MaximumOrderValue > decimal.Zero &&
                 criterion.MaximumOrderValue <
                 order.ItemsSubtotalExclTax + order.ItemsSubtotalTax) ||
                (criterion.AssociatedShippingMethodId > 0 &&
                 criterion.AssociatedShippingMethodId != order.ShippingMethodId &&
                 order.ShippingMethodId > 0))
                return newPrice;
        }

        // The order's lines are copied into a separate list, so adding a candidate line below
        // never changes order.OrderItems.
        List<SalesOrderItem> sandboxItems = new List<SalesOrderItem>();
        if (order?.OrderItems?.Count > 0)
        {
            SalesOrderItem[] orderItemsCopy = new SalesOrderItem[order.OrderItems.Count];
            order.OrderItems.CopyTo(orderItemsCopy);
            if (orderItemsCopy.Length > 0)
                sandboxItems.AddRange(orderItemsCopy);
        }

        // When pricing something that may not be on the order yet, a line for it is added to the
        // copy unless one already matches by product or line id and by variant. Each field falls
        // back from product to item to variant, then to 0.
        if (forProductNotInOrder is not null || forItemToAddToOrder is not null ||
            forProductVariantNotInOrder is not null)
        {
            if (sandboxItems.Count(item => (item.ProductId == forProductNotInOrder?.Id ||
                                            item.Id == forItemToAddToOrder?.Id) &&
                                           (item.ProductVariantId == forProductNotInOrder?.DefaultVariant?.Id ||
                                            item.ProductVariantId == forItemToAddToOrder?.ProductVariantId ||
                                            item.ProductVariantId == forProductVariantNotInOrder?.Id)) <= 0)
                sandboxItems.Add(new SalesOrderItem()
                {
                    ItemName = forProductNotInOrder?.Name ??
                               forItemToAddToOrder?.ItemName ?? forProductVariantNotInOrder?.Name,
                    Quantity = itemOrderQuantityToAdd,
                    MeasureVolumeInBaseUnit = forProductNotInOrder?.CurrentUnitPrice?.MeasureUnitVolumeToBaseUnit ??
                                              forItemToAddToOrder?.MeasureVolumeInBaseUnit ??
                                              forProductVariantNotInOrder?.CurrentUnitPrice?.MeasureUnitVolumeToBaseUnit ??
                                              0,
                    ProductVariantId = forProductNotInOrder?.DefaultVariant?.Id ??
                                       forItemToAddToOrder?.ProductVariantId ??
                                       forProductVariantNotInOrder?.Id ?? 0,
                    ProductId = forProductNotInOrder?.Id ??
                                forItemToAddToOrder?.ProductId ??
                                forProductVariantNotInOrder?.ProductId ?? 0
                });
        }

        PromotionCriterionCollection? allCriteria;
        switch (criterion.PromotionType)
        {
            case PromotionType.GiftCardOrVoucher:
                // Without an account, the criterion's own account is used.
                allCriteria = await PromotionCriterionManager.GetPromotionCriteriaAsync(new()
                {
                    AccountId = account?.Id ?? criterion.AccountId,
                    PromotionId = criterion.PromotionId
                });
                // Each line in the copy is counted if at least one criterion of this promotion
                // matches its product, variant (0 means any), base-unit quantity limits and
                // shipping method. The discount applies only when that count equals the order's
                // own line count.
                if (order is not null && sandboxItems.Count(item => allCriteria?.Count(c =>
                        c.AssociatedProductId == item.ProductId &&
                        (c.AssociatedProductVariantId == 0 ||
                         c.AssociatedProductVariantId == item.ProductVariantId) &&
                        ((c.MinimumItemQuantity > 0 &&
                          c.MinimumItemQuantity <= item.Quantity * item.MeasureVolumeInBaseUnit) ||
                         c.MinimumItemQuantity <= 0) &&
                        ((c.MaximumItemQuantity > 0 &&
                          c.MaximumItemQuantity >= item.Quantity * item.MeasureVolumeInBaseUnit) ||
                         c.MaximumItemQuantity <= 0) &&
                        (c.AssociatedShippingMethodId == 0 ||
                         c.AssociatedShippingMethodId == order.ShippingMethodId ||
                         order.ShippingMethodId == 0)) > 0) ==
                    order.OrderItems?.Count)
                {
                    // The criterion's discount is applied to the full price and kept only if it
                    // lowers it.
                    var calculatedPrice = GetCalculatedPrice(criterion.DiscountType, price, criterion.Discount);
                    if (calculatedPrice < newPrice)
                        newPrice = calculatedPrice;
                }

                break;
            case PromotionType.ProductsMix:
                // Takes the first line for the criterion's product; a variant id of 0 or less
                // matches any variant.
                var sandboxItem = sandboxItems?.FirstOrDefault(
                    item => item.ProductId == criterion.AssociatedProductId &&
                            (item.ProductVariantId == criterion.AssociatedProductVariantId ||
                             criterion.AssociatedProductVariantId <= 0));
                // If no order line matches, this sum is null. Any active minimum or maximum then
                // fails its comparison and no discount is given. A line added to the copy above
                // already holds the quantity to add, so it is counted once.
                var totalQuantityToAdd = sandboxItem?.Quantity * sandboxItem?.MeasureVolumeInBaseUnit +
                                         (order?.OrderItems?.Contains(sandboxItem) == true
                                             ? itemOrderQuantityToAdd * itemOrderQuantityVolumeInBaseUnit
                                             : decimal.Zero);
                if ((criterion.MinimumItemQuantity > 0 &&
                     !(criterion.MinimumItemQuantity <= totalQuantityToAdd)) ||
                    (criterion.MaximumItemQuantity > 0 &&
                     !(criterion.MaximumItemQuantity >= totalQuantityToAdd)))
                    break;

                // Without an order, the null-coalesced method id is 0, so the shipping check never
                // blocks.
                if (criterion.AssociatedShippingMethodId > 0 &&
                    criterion.AssociatedShippingMethodId != order?.ShippingMethodId &&
                    (order?.ShippingMethodId ?? 0) != 0)
                    break;
                // The discount is applied per base unit and scaled back: price 12 and volume 6
                // give a unit price of 2. A fixed 0.5 gives 1.5, times 6 is 9. A volume of 0 or
                // less uses the price as is.
                var unitPrice = sandboxItem is null || sandboxItem.MeasureVolumeInBaseUnit <= decimal.Zero
                    ? price
                    : price / sandboxItem.MeasureVolumeInBaseUnit;
                var calculatedPriceForMeasureUnit =
                    GetCalculatedPrice(criterion.DiscountType, unitPrice, criterion.Discount);
                var calculatedPriceForProduct = calculatedPriceForMeasureUnit *
                                                (sandboxItem is null || sandboxItem.MeasureVolumeInBaseUnit <= decimal.Zero
                                                    ? decimal.One
                                                    : sandboxItem.MeasureVolumeInBaseUnit);
                if (calculatedPriceForProduct < newPrice)
                    newPrice = calculatedPriceForProduct;
                break;
            // Other promotion types do not change an item's price here.
            default:
                newPrice = price;
                break;
        }

        return newPrice;
    }

    /// <summary>
    /// Recalculate order discount (not including shipping cost)
    /// </summary>
    public static async Task<DiscountAmount> RecalculateOrderLevelDiscountAsync(this SalesOrder order, TorroZoAccount? account,
        IEnumerable<PromotionCriterion>? criteria, PromotionCodeCollection? validPromotionCodes = null,
        PriceVatCalculationType accountProductPriceVatCalculationType = PriceVatCalculationType.ExcludingVat, bool vatReverseCharged = false)
    {
        // Null criteria become an empty list, which returns a zero discount.
        var promotionCriteria = criteria?.ToList() ?? new List<PromotionCriterion>();
        var discount = new DiscountAmount();
        // A null order also lands here, since its null line count fails the "> 0" test.
        if (order?.ItemsSubtotalExclTax <= 0 ||
            !(order?.OrderItems?.Count > 0) ||
            !promotionCriteria.Any())
            return discount;
        // Keeps active OrderTotalDiscount criteria. Item limits count order lines, not quantities.
        // The order value includes tax only when the account prices include VAT. Excluded-customer
        // and limited-to-customer lists apply only when non-empty.
        var applicablePromotionCriterion = promotionCriteria.Where(item =>
            item.PromotionType == PromotionType.OrderTotalDiscount &&
            item.Status == EntityStatus.Active &&
            (item.MinimumItemQuantity <= 0 ||
             order.OrderItems.Count >= item.MinimumItemQuantity) &&
            (item.MaximumItemQuantity <= 0 ||
             order.OrderItems.Count <= item.MaximumItemQuantity) &&
            (item.MinimumOrderValue <= decimal.Zero ||
             (accountProductPriceVatCalculationType == PriceVatCalculationType.IncludingVat
                 ? order.ItemsSubtotalTax + order.ItemsSubtotalExclTax
                 : order.ItemsSubtotalExclTax) >= item.MinimumOrderValue) &&
            (item.MaximumOrderValue <= decimal.Zero ||
             (accountProductPriceVatCalculationType == PriceVatCalculationType.IncludingVat
                 ? order.ItemsSubtotalTax + order.ItemsSubtotalExclTax
                 : order.ItemsSubtotalExclTax) <= item.MaximumOrderValue) &&
            (item.AssociatedShippingMethodId <= 0 ||
             item.AssociatedShippingMethodId == order.ShippingMethodId ||
             order.ShippingMethodId == 0))?.Where(item =>
            !(item.AdditionalCriteria?.ExcludedCustomerIds?.Count > 0) ||
            item.AdditionalCriteria?.ExcludedCustomerIds?.Count(cid => cid == order?.CustomerId) == 0)?.Where(item =>
            !(item.AdditionalCriteria?.LimitedToCustomerIds?.Count > 0) ||
            item.AdditionalCriteria?.LimitedToCustomerIds?.Count(cid => cid == order?.CustomerId) > 0).ToList();

        if (!applicablePromotionCriterion.Any())
            return new();
        // The maximum carries across iterations; the VAT share is recomputed from the current
        // maximum on each pass.
        decimal maxDiscountValue = default;
        decimal discountVatValue = default;
            foreach (var criterion in applicablePromotionCriterion)
            {
                if (criterion.RequirePromotionCode &&
                    !(validPromotionCodes?.Count() > 0 &&
                      validPromotionCodes.Count(item => item.PromotionId == criterion.PromotionId) > 0))
                    continue;
                // Guards the divisions below against a zero subtotal.
                if (order.ItemsSubtotalExclTax > decimal.Zero)
                {
                    switch (criterion.DiscountType)
                    {
                        case DiscountType.FixedValue:
                            // A fixed discount on VAT-inclusive pricing is turned into its
                            // excluding-VAT part: 12 with subtotal 100 and tax 20 gives 12 / 1.2 =
                            // 10. Custom criteria do not change the maximum here.
                            maxDiscountValue = Math.Max(accountProductPriceVatCalculationType == PriceVatCalculationType.ExcludingVat
                                ? criterion.Discount
                                : criterion.Discount / (decimal.One + (order.ItemsSubtotalTax / order.ItemsSubtotalExclTax)), maxDiscountValue);
                            break;
                        case DiscountType.Percentage:
                            // Discount is a fraction: 0.1 on a subtotal of 200 gives 20.
                            maxDiscountValue = Math.Max(order.ItemsSubtotalExclTax * criterion.Discount,
                                maxDiscountValue);
                            break;
                    }
                    // VAT follows the items' tax ratio: a discount of 10 on subtotal 100 with tax
                    // 20 gives 2.
                    discountVatValue = (maxDiscountValue / order.ItemsSubtotalExclTax) * order.ItemsSubtotalTax;
                }
                // A negative VAT share resets both amounts to zero. Under reverse charge, only the
                // VAT part is dropped.
                if (discountVatValue < decimal.Zero)
                {
                    discountVatValue = default;
                    maxDiscountValue = default;
                }
                else if (vatReverseCharged)
                    discountVatValue = default;
            }

            // The largest discount of the criteria that pass the promotion-code check is used.
            return new()
            {
                AmountExclTax = maxDiscountValue,
                AmountTax = discountVatValue
            };
    }

    /// <summary>
    /// Recalculate shipping cost discount if any
    /// </summary>
    public static async Task<DiscountAmount> RecalculateShippingCostDiscountAsync(this SalesOrder order, TorroZoAccount? account,
         IEnumerable<PromotionCriterion>? criteria, PromotionCodeCollection? validPromotionCodes = null,
        PriceVatCalculationType accountProductPriceVatCalculationType = PriceVatCalculationType.ExcludingVat, bool vatReverseCharged = false)
    {
        // Null criteria become an empty list and yield a zero discount.
        var promotionCriteria =
            criteria?.ToList() ?? new List<PromotionCriterion>();
        var discount = new DiscountAmount();
        // Shipping discounts still need a positive items subtotal and at least one order line.
        if (order?.ItemsSubtotalExclTax <= 0 ||
            !(order?.OrderItems?.Count > 0) ||
            !promotionCriteria.Any())
            return discount;
        // Same filters as the order-level method, but for FreeShipping criteria. Customer include
        // and exclude lists are not checked here.
        var applicablePromotionCriterion =
            promotionCriteria?.Where(item =>
                item.PromotionType == PromotionType.FreeShipping &&
                item.Status == EntityStatus.Active &&
                (item.MinimumItemQuantity <= 0 ||
                 order.OrderItems.Count >= item.MinimumItemQuantity) &&
                (item.MaximumItemQuantity <= 0 ||
                 order.OrderItems.Count <= item.MaximumItemQuantity) &&
                (item.MinimumOrderValue <= decimal.Zero ||
                 (accountProductPriceVatCalculationType == PriceVatCalculationType.IncludingVat
                     ? order.ItemsSubtotalTax + order.ItemsSubtotalExclTax
                     : order.ItemsSubtotalExclTax) >= item.MinimumOrderValue) &&
                (item.MaximumOrderValue <= decimal.Zero ||
                 (accountProductPriceVatCalculationType == PriceVatCalculationType.IncludingVat
                     ? order.ItemsSubtotalTax + order.ItemsSubtotalExclTax
                     : order.ItemsSubtotalExclTax) <= item.MaximumOrderValue) &&
                (item.AssociatedShippingMethodId <= 0 ||
                 item.AssociatedShippingMethodId == order.ShippingMethodId ||
                 order.ShippingMethodId == 0))?.ToList();
        if (!applicablePromotionCriterion.Any())
            return discount;
        decimal maxDiscountValue = default;
        decimal discountVatValue = default;
        foreach (var criterion in applicablePromotionCriterion)
        {
            // Code-only criteria without a matching valid code are skipped.
            if (criterion.RequirePromotionCode &&
                !(validPromotionCodes?.Count() > 0 &&
                  validPromotionCodes.Count(item => item.PromotionId == criterion.PromotionId) > 0))
                continue;
            switch (criterion.DiscountType)
            {
                case DiscountType.FixedValue:
                    // A fixed shipping discount is used as given, with no VAT conversion.
                    maxDiscountValue = Math.Max(criterion.Discount, maxDiscountValue);
                    break;
                case DiscountType.Percentage:
                    // The percentage is taken from the shipping cost.
                    maxDiscountValue = Math.Max(order.ShippingCostExclTax * criterion.Discount,
                        maxDiscountValue);
                    break;
                case DiscountType.Custom:
                    // Custom sets the shipping price to the criterion value: shipping 15 with a
                    // value of 5 gives a discount of 10.
                    maxDiscountValue =
                        Math.Max(
                                order.ShippingCostExclTax - criterion.Discount, maxDiscountValue);
                    break;
            }

            // VAT follows the shipping tax ratio. Free or zero shipping gives no VAT share, which
            // avoids dividing by zero.
            discountVatValue = order.ShippingCostExclTax <= decimal.Zero
                ? default
                : (maxDiscountValue * order.ShippingCostTax) / order.ShippingCostExclTax;
            // A negative result, such as a custom value above the shipping cost, resets both
            // amounts to zero.
            if (discountVatValue < decimal.Zero)
            {
                discountVatValue = default;
                maxDiscountValue = default;
            }
            else if (vatReverseCharged)
                discountVatValue = default;
        }

        // As with items, the largest discount of the criteria that have a valid code is applied.
        return new()
        {
            AmountExclTax = maxDiscountValue,
            AmountTax = discountVatValue
        };
    }

    #region Convenient access

    /// <summary>
    /// Calculates the best discount of the given promotion type for an order
    /// </summary>
    public static async Task<DiscountAmount> CalculateDiscountAsync(this SalesOrder order,
        IEnumerable<PromotionCriterion>? criteria, PromotionType promotionType , PromotionCodeCollection? validPromotionCodes = null,
        PriceVatCalculationType accountProductPriceVatCalculationType = PriceVatCalculationType.ExcludingVat, bool vatReverseCharged = false)
    {
        var promotionCriteria =
            criteria?.ToList() ?? new List<PromotionCriterion>();
        var discount = new DiscountAmount();
        // A null order returns here, because its null line count fails the test.
        if (order?.ItemsSubtotalExclTax <= 0 ||
            !(order?.OrderItems?.Count > 0) ||
            !promotionCriteria.Any())
            return discount;
        // Orders without a positive customer id get no discount, since customer groups are looked
        // up by that id.
        if (order?.CustomerId <= 0)
            return discount;
        // Limits are compared against the gross items subtotal when the account prices include
        // VAT, and the net subtotal otherwise.
        var amount = accountProductPriceVatCalculationType == PriceVatCalculationType.IncludingVat
            ? order.ItemsSubtotalExclTax + order.ItemsSubtotalTax
            : order.ItemsSubtotalExclTax;
        // The filter runs lazily and is only evaluated by the group filter below.
        var applicablePromotionCriterion =
            promotionCriteria.Where(item =>
                item.PromotionType == promotionType &&
                item.Status == EntityStatus.Active &&
                (item.MinimumItemQuantity <= 0 ||
                 order.OrderItems.Count >= item.MinimumItemQuantity) &&
                (item.MaximumItemQuantity <= 0 ||
                 order.OrderItems.Count <= item.MaximumItemQuantity) &&
                (item.MinimumOrderValue <= decimal.Zero ||
                 amount >= item.MinimumOrderValue) &&
                (item.MaximumOrderValue <= decimal.Zero ||
                 amount <= item.MaximumOrderValue) &&
                (item.AssociatedShippingMethodId <= 0 ||
                 item.AssociatedShippingMethodId == order.ShippingMethodId ||
                 order.ShippingMethodId <= 0));

        // Loads the customer's active groups to match against each criterion's associated group.
        var customerGroups = await CustomerGroupCommand.GetCustomerGroupsByCustomerIdAsync(
            order.CustomerId, EntityStatus.Active);
        // Criteria with group 0 apply to everyone. Others need the customer to be in that group,
        // and customers with no groups get only group-0 criteria.
        var optionalApplicablePromotionCriterion = customerGroups?.Count > 0
            ? applicablePromotionCriterion.Where(item =>
                item.AssociatedCustomerGroupId == 0 ||
                customerGroups.Any(o => o.Id == item.AssociatedCustomerGroupId)).ToList()
            : applicablePromotionCriterion.Where(item =>
                item.AssociatedCustomerGroupId == 0).ToList();

        applicablePromotionCriterion = optionalApplicablePromotionCriterion.ToList();
        if (!applicablePromotionCriterion.Any())
            return new();

        decimal orderSubTotal = default;
        decimal orderSubTotalTax = default;
        // The discount base is the items subtotal or the shipping cost. For other promotion types
        // both stay 0, so percentages give 0.
        if (promotionType == PromotionType.OrderTotalDiscount)
        {
            orderSubTotal = order.ItemsSubtotalExclTax;
            orderSubTotalTax = order.ItemsSubtotalTax;
        }
        else if (promotionType == PromotionType.FreeShipping)
        {
            orderSubTotal = order.ShippingCostExclTax;
            orderSubTotalTax = order.ShippingCostTax;
        }

        foreach (var criterion in applicablePromotionCriterion)
        {
            if (criterion.RequirePromotionCode &&
                !(validPromotionCodes?.Count() > 0 &&
                  validPromotionCodes.Count(item => item.PromotionId == criterion.PromotionId) > 0))
                continue;

            // The default treats Discount as a fraction of the base, which covers Percentage.
            var discountValue = orderSubTotal * criterion.Discount;
            // A fixed discount is net of VAT only under VAT-inclusive pricing with a positive
            // base; Custom gives base minus value.
            if (criterion.DiscountType == DiscountType.FixedValue)
                discountValue = accountProductPriceVatCalculationType == PriceVatCalculationType.ExcludingVat ||
                                orderSubTotal <= decimal.Zero
                    ? criterion.Discount
                    : criterion.Discount / (decimal.One + orderSubTotalTax / orderSubTotal);
            else if (criterion.DiscountType == DiscountType.Custom)
                discountValue = orderSubTotal - criterion.Discount;

            // Like the two methods above, this keeps the largest discount across all criteria
            // that have a valid code.
            discount.AmountExclTax = Math.Max(discountValue, discount.AmountExclTax);
        }

        // The VAT share is taken once, from the final maximum, in proportion to the base's tax: 10
        // of 50 with tax 10 gives 2.
        discount.AmountTax = orderSubTotal > decimal.Zero
            ? discount.AmountExclTax / orderSubTotal * orderSubTotalTax
            : default;

        // A negative maximum, such as from a custom value above the base, resets both amounts to
        // zero. Reverse charge zeroes only the tax.
        if (discount.AmountExclTax < decimal.Zero)
        {
            discount.AmountTax = default;
            discount.AmountExclTax = default;
        }
        else if (vatReverseCharged)
            discount.AmountTax = decimal.Zero;

        return discount;
    }

    #endregion

    #region Helper methods

    /// <summary>
    /// Turns a discount into a new price: from 100, FixedValue 5 gives 95, Percentage 0.1 gives 90,
    /// and Custom 80 gives 80. Unknown types return the price unchanged.
    /// </summary>
    private static decimal GetCalculatedPrice(DiscountType discountType, decimal price, decimal discountValue)
    {
        decimal calculatedPrice = price;
        switch (discountType)
        {
            case DiscountType.FixedValue:
                // The result can go below zero if the discount exceeds the price; callers keep it
                // only when it is lower.
                calculatedPrice = price - discountValue;
                break;
            case DiscountType.Percentage:
                // Discount is a fraction here, so 0.25 means a quarter off.
                calculatedPrice = price * (decimal.One - discountValue);
                break;
            case DiscountType.Custom:
                // Custom replaces the price with the discount value itself.
                calculatedPrice = discountValue;
                break;
            default:
                calculatedPrice = price;
                break;
        }

        return calculatedPrice;
    }

    #endregion
}
