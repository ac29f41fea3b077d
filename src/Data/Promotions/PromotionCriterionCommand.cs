/*
 * Reads and writes promotion criteria; every read passes the criteria through WithPromotionsAsync,
 * which overlays fields of each parent promotion onto its criteria. The product query filters
 * after that overlay, so a promotion's non-Active status removes its criteria, and a limit of 0
 * means no limit: a criterion with MinimumItemQuantity 3 and MaximumItemQuantity 0 matches an
 * order of 5 items. With AssociatedProductId 0, only the account and promotion filters apply,
 * whatever the status.
 */
using TorroZo.Common.Promotions;

namespace TorroZo.Data.Promotions;

public static class PromotionCriterionCommand
{
    /// <summary>
    /// The criteria of the account or promotion; for a product (and variant), those of Active promotions
    /// that name it, whose item quantity and order value limits hold.
    /// </summary>
    public static async Task<PromotionCriterionCollection> GetPromotionCriteriaAsync(PromotionCriterionFilter f) =>
        (await WithPromotionsAsync(await EntityStore.ListAsync<PromotionCriterion>(c => (f.AccountId <= 0 || c.AccountId == f.AccountId) &&
            (f.PromotionId <= 0 || c.PromotionId == f.PromotionId))))
        .Where(c => f.AssociatedProductId <= 0 || c.AssociatedProductId == f.AssociatedProductId && c.Status == EntityStatus.Active &&
            (c.AssociatedProductVariantId <= 0 || c.AssociatedProductVariantId == f.AssociatedProductVariantId) &&
            (c.MinimumItemQuantity <= 0 || f.ItemOrderQuantity >= c.MinimumItemQuantity) && (c.MaximumItemQuantity <= 0 || f.ItemOrderQuantity <= c.MaximumItemQuantity) &&
            (c.MinimumOrderValue <= 0 || f.OrderValue >= c.MinimumOrderValue) && (c.MaximumOrderValue <= 0 || f.OrderValue <= c.MaximumOrderValue))
        .ToCollection<PromotionCriterion, PromotionCriterionCollection>();

    /// <summary>Each criterion carries its promotion's type, discount, status, dates, code requirement, site and channel, where the promotion sets them.</summary>
    private static async Task<List<PromotionCriterion>> WithPromotionsAsync(List<PromotionCriterion> criteria)
    {
        // Grouping by PromotionId fetches each promotion once, however many criteria share it.
        foreach (var group in criteria.GroupBy(c => c.PromotionId))
        {
            var promotion = await EntityStore.GetAsync<Promotion>(group.Key);
            // Criteria whose promotion is not found keep all their own values.
            if (promotion == null) continue;
            foreach (var c in group)
            {
                if (promotion.PromotionType != PromotionType.NotDefined) c.PromotionType = promotion.PromotionType;
                // Type and amount move as a pair, and only when the promotion's discount is
                // non-zero.
                if (promotion.Discount != 0) (c.DiscountType, c.Discount) = (promotion.DiscountType, promotion.Discount);
                // OR-ed, so a code is required if either side requires one; the promotion cannot
                // clear it.
                c.RequirePromotionCode |= promotion.RequirePromotionCode;
                if (promotion.PromotionStartOnUtc != default) c.PromotionStartOnUtc = promotion.PromotionStartOnUtc;
                if (promotion.PromotionEndOnUtc != default) c.PromotionEndOnUtc = promotion.PromotionEndOnUtc;
                if (promotion.AssociatedSiteId > 0) c.AssociatedSiteId = promotion.AssociatedSiteId;
                if (promotion.AssociatedSalesChannelId > 0) c.AssociatedSalesChannelId = promotion.AssociatedSalesChannelId;
                // An Active promotion leaves the criterion's own status, which may itself be
                // inactive.
                if (promotion.Status != EntityStatus.Active) c.Status = promotion.Status;
            }
        }

        return criteria;
    }

    /// <summary>
    /// A missing id gives null; a found criterion gets the same overlay as a one-item list.
    /// </summary>
    public static async Task<PromotionCriterion> GetPromotionCriterionAsync(long id) =>
        await EntityStore.GetAsync<PromotionCriterion>(id) is { } c ? (await WithPromotionsAsync([c]))[0] : null;

    public static async Task<PromotionCriterion> CreatePromotionCriterion(PromotionCriterion criterion)
    {
        // If the promotion is not found either, the account id becomes 0.
        if (criterion.AccountId <= 0) criterion.AccountId = (await EntityStore.GetAsync<Promotion>(criterion.PromotionId))?.AccountId ?? 0;
        return await EntityStore.InsertAsync(criterion);
    }

    public static Task<PromotionCriterion> UpdatePromotionCriterion(PromotionCriterion criterion) => EntityStore.UpdateAsync(criterion);
    public static Task<bool> DeletePromotionCriterionAsync(long id) => EntityStore.DeleteAsync<PromotionCriterion>(id);

    /// <summary>
    /// All of the account's criteria, overlaid but not filtered by product, status or limits.
    /// </summary>
    public static async Task<PromotionCriterionCollection> GetPromotionCriteriaByAccountAsync(long accountId, bool skipCache) =>
        (await WithPromotionsAsync(await EntityStore.ListAsync<PromotionCriterion>(c => c.AccountId == accountId)))
        .ToCollection<PromotionCriterion, PromotionCriterionCollection>();
}
