/*
 * Filters codes by account, promotion, code list, site and channel; Sta defaults to Any, zero.
 */
namespace TorroZo.Common.Promotions;

public class PromotionCodeFilter
{
    public long AccountId { get; set; }
    public long PromotionId { get; set; }
    public List<string> PromotionCodes { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
    public PromotionCodeSta Sta { get; set; }
}
