/*
 * One rule of a promotion. It holds the discount, what the rule attaches to (a shipping method,
 * product, variant, customer group, site or channel), item quantity and order value bounds, and
 * the active window. It can also ask for a look-up of the customer's order history over a date
 * range, with count and value bounds on that history.
 */
namespace TorroZo.Common.Promotions;

public class PromotionCriterion : BaseEntity
{
    public long AccountId { get; set; }
    public long PromotionId { get; set; }
    public PromotionType PromotionType { get; set; }
    public DiscountType DiscountType { get; set; }
    /// <summary>A fraction (0.1 = 10%) when the discount type is Percentage.</summary>
    public decimal Discount { get; set; }
    public bool RequirePromotionCode { get; set; }
    public long AssociatedShippingMethodId { get; set; }
    public long AssociatedProductId { get; set; }
    public long AssociatedProductVariantId { get; set; }
    public long AssociatedCustomerGroupId { get; set; }
    public long AssociatedSiteId { get; set; }
    public long AssociatedSalesChannelId { get; set; }
    public int MinimumItemQuantity { get; set; }
    public int MaximumItemQuantity { get; set; }
    public decimal MinimumOrderValue { get; set; }
    public decimal MaximumOrderValue { get; set; }
    public DateTime PromotionStartOnUtc { get; set; }
    public DateTime PromotionEndOnUtc { get; set; }
    public bool HistoryOrderLookupRequired { get; set; }
    public DateTime HistoryOrderLookupFromUtc { get; set; }
    public DateTime HistoryOrderLookupToUtc { get; set; }
    /// <summary>A negative limit is off.</summary>
    public int MinimumHistoryOrderCount { get; set; } = -1;
    /// <summary>
    /// These three start at -1 as well, so a new criterion carries no history bounds until they are
    /// set.
    /// </summary>
    public int MaximumHistoryOrderCount { get; set; } = -1;
    public decimal MinimumHistoryOrderValue { get; set; } = -1;
    public decimal MaximumHistoryOrderValue { get; set; } = -1;
    /// <summary>
    /// Not initialized here, so it is null unless assigned, although the lists inside it start
    /// empty.
    /// </summary>
    public PromotionAdditionalCriteria AdditionalCriteria { get; set; }
}
