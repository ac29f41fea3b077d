/*
 * A promotion code for one promotion, site and sales channel, with a validity window.
 */
namespace TorroZo.Common.Promotions;

public class PromotionCode : BaseEntity
{
    public long AccountId { get; set; }
    public long PromotionId { get; set; }
    public string Code { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
    public DateTime ValidFromUtc { get; set; }
    public DateTime ValidToUtc { get; set; }
}
