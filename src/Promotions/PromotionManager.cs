/*
 * Fetches and updates promotions and works out which promotion criteria apply to a shopper right
 * now. GetAvailablePromotionCriteriaAsync loads the account's criteria and keeps those matching
 * the site, sales channel and current UTC window. ApplyOrderRestrictionCriteria then drops those
 * whose order-history bounds the customer fails. The read methods return empty or null for
 * non-positive ids instead of querying.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Products;
using TorroZo.Common.Promotions;
using TorroZo.Data.Promotions;

namespace TorroZo.Core.Promotions;

public static class PromotionManager
{
    public static Task<PromotionCollection> GetPromotionsAsync(PromotionFilter filter)
    {
        // A non-positive AccountId yields an empty collection without calling PromotionCommand.
        return filter.AccountId <= 0
            ? Task.FromResult(new PromotionCollection())
            : PromotionCommand.GetPromotionsAsync(filter);
    }

    public static Task<Promotion> GetPromotionAsync(long promotionId)
    {
        return promotionId <= 0
            ? Task.FromResult((Promotion)null)
            : PromotionCommand.GetPromotionAsync(promotionId);
    }

    public static Task<Promotion> CreatePromotion(Promotion promotion)
    {
        return PromotionCommand.CreatePromotion(promotion);
    }

    public static async Task<Promotion> UpdatePromotion(Promotion promotion)
    {
        var ret =
            await PromotionCommand.UpdatePromotion(promotion);
        // Re-reads the account's criteria with skipCache true after the save; the returned
        // collection is discarded.
        await PromotionCriterionCommand.GetPromotionCriteriaByAccountAsync(promotion.AccountId, true);
        return ret;
    }

    /**
	 * Returns all valid promotion criterion by qualifying based on site, sales-channel, date-time, history order
	 * logic will not apply any validations to Add To Each Checkout, but will apply other validations
	 * (if there are multiple, will return all)
	 */
    public static async Task<PromotionCriterionCollection> GetAvailablePromotionCriteriaAsync(
        TorroZoAccount account, long siteId = 0, long salesChannelId = 0, long customerId = 0)
    {
        if (!(account?.Id > 0)) return new PromotionCriterionCollection();
        var allPromotionCriteria =
            await PromotionCriterionManager.GetPromotionCriteriaByAccountAsync(account.Id);

        // A null lookup result becomes an empty collection; an empty one is returned as is.
        if (!(allPromotionCriteria?.Count > 0)) return allPromotionCriteria ?? new PromotionCriterionCollection();
        
        var qualifiedCriteria = new PromotionCriterionCollection();
        // A site or sales channel id of 0 on a criterion matches any request; otherwise it must
        // equal the id passed in, so siteId 0 only matches criteria with no site. A date failing
        // IsValidSqlDateTime leaves that side of the window open, so an unset start with an end
        // tomorrow qualifies now.
        qualifiedCriteria.AddRange(allPromotionCriteria.Where(item =>
            (item.AssociatedSiteId == 0 || item.AssociatedSiteId == siteId)
            && (item.AssociatedSalesChannelId == 0 ||
                item.AssociatedSalesChannelId == salesChannelId)
            &&
            (!item.PromotionEndOnUtc.IsValidSqlDateTime() ||
             item.PromotionEndOnUtc >= DateTime.UtcNow)
            && (!item.PromotionStartOnUtc.IsValidSqlDateTime() ||
                item.PromotionStartOnUtc <= DateTime.UtcNow)));
        // return if no criteria
        if(qualifiedCriteria?.Count <=0) return qualifiedCriteria;
        
        // All the validations by customer history will be done here in this function. This is to get around unnecessary
        // database calls in situations where promotion criteria are not met currently which may change once the user makes
        // a purchase or go above certain threshold
        // For Cart Orchestration, the promotions only show the available promotions, and this will be done importantly
        // when the final checkout happens

        return await ApplyOrderRestrictionCriteria(qualifiedCriteria, account, customerId);
    }


    // This method will apply the criteria related to order history and fetch the criteria that matches the criteria
    private static async Task<PromotionCriterionCollection> ApplyOrderRestrictionCriteria(
        IEnumerable<PromotionCriterion> qualifiedCriteria, TorroZoAccount account, long customerId = 0)
    {
        // Criteria without HistoryOrderLookupRequired pass through untouched, and the result is
        // always a fresh collection.
        var result = new PromotionCriterionCollection();
        var orderRestrictionCriteria = qualifiedCriteria.Where(item => item.HistoryOrderLookupRequired);

        if (orderRestrictionCriteria.Any())
        {
            // Each restricted criterion costs one order summary call over its own lookup window,
            // awaited one after another.
            if (customerId > 0)
            {
                var filteredCriteria = new List<PromotionCriterion>();
                foreach (var criterion in orderRestrictionCriteria)
                {
                    var orderSummary = await TorroZo.Core.Reporting.CustomerReportManager.GetCustomerOrderSummaryAsync(
                        customerId,
                        criterion.HistoryOrderLookupFromUtc,
                        criterion.HistoryOrderLookupToUtc);

                    // A missing summary, or one for another customer, skips the checks, so the
                    // criterion is not removed.
                    if (orderSummary?.CustomerId != customerId)
                    {
                        continue;
                    }

                    // filteredCriteria collects the criteria to remove, and a negative bound
                    // disables its check. The count maximum is exclusive: with
                    // MaximumHistoryOrderCount 3, a customer with 3 orders is removed.
                    if (criterion.MinimumHistoryOrderCount >= 0 &&
                        orderSummary.TotalOrderCount < criterion.MinimumHistoryOrderCount)
                    {
                        filteredCriteria.Add(criterion);
                        continue;
                    }

                    if (criterion.MaximumHistoryOrderCount >= 0 &&
                        orderSummary.TotalOrderCount >= criterion.MaximumHistoryOrderCount)
                    {
                        filteredCriteria.Add(criterion);
                        continue;
                    }

                    if (!(criterion.MinimumHistoryOrderValue >= 0) &&
                        !(criterion.MaximumHistoryOrderValue >= 0)) continue;

                    // Tax-inclusive accounts compare value including tax: 90 plus 18 tax is 108,
                    // which passes a minimum of 100, while the else branch compares 90 and removes
                    // the criterion. A value equal to the maximum still qualifies.
                    if (account.ProductPriceVatCalculationType == PriceVatCalculationType.IncTax)
                    {
                        if (criterion.MinimumHistoryOrderValue >= 0 &&
                            orderSummary.TotalOrderValueExclTax + orderSummary.TotalOrderTax <
                            criterion.MinimumHistoryOrderValue)
                        {
                            filteredCriteria.Add(criterion);
                            continue;
                        }

                        if (criterion.MaximumHistoryOrderValue >= 0 &&
                            orderSummary.TotalOrderValueExclTax +  orderSummary.TotalOrderTax >
                            criterion.MaximumHistoryOrderValue)
                        {
                            filteredCriteria.Add(criterion);
                            continue;
                        }
                    }
                    else
                    {
                        if (criterion.MinimumHistoryOrderValue >= 0 &&
                            orderSummary.TotalOrderValueExclTax < criterion.MinimumHistoryOrderValue)
                        {
                            filteredCriteria.Add(criterion);
                            continue;
                        }

                        if (criterion.MaximumHistoryOrderValue >= 0 &&
                            orderSummary.TotalOrderValueExclTax > criterion.MaximumHistoryOrderValue)
                        {
                            filteredCriteria.Add(criterion);
                            continue;
                        }
                    }
                }

                if (filteredCriteria?.Count() > 0)
                {
                    // Removal uses List.Contains, which matches by the criterion type's default
                    // equality.
                    qualifiedCriteria = qualifiedCriteria
                        .Where(item => !filteredCriteria.Contains(item)).ToList();
                }
            }
            else
            {
                // Without a customer no history can be checked, so every restricted criterion is
                // dropped.
                qualifiedCriteria = qualifiedCriteria
                    .Where(item => !orderRestrictionCriteria.Contains(item)).ToList();
            }
        }

        if (qualifiedCriteria?.Count() > 0)
            result.AddRange(qualifiedCriteria);
        return result;
    }
}
