/*
 * Paged promotion listing for one account.
 */
namespace TorroZo.Common.Promotions;

public class PromotionFilter
{
    public long AccountId { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}
