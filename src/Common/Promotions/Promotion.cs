/*
 * A promotion for an account: its type, discount type and amount, whether a code is required, site
 * and channel, and start and end times.
 */
namespace TorroZo.Common.Promotions;

public class Promotion : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
    public PromotionType PromotionType { get; set; }
    public DiscountType DiscountType { get; set; }
    public decimal Discount { get; set; }
    public bool RequirePromotionCode { get; set; }
    public long AssociatedSiteId { get; set; }
    public long AssociatedSalesChannelId { get; set; }
    public DateTime PromotionStartOnUtc { get; set; }
    public DateTime PromotionEndOnUtc { get; set; }
}
