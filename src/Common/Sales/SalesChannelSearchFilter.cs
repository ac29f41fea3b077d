/*
 * The paging and filters of a sales channel search; ChannelTypes starts as an empty array, not
 * null, when it is never set.
 */
namespace TorroZo.Common.Sales;

public class SalesChannelSearchFilter
{
    public long AccountId { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public long ChannelCategoryId { get; set; }
    public string NameKeywords { get; set; }
    public EntityStatus? Status { get; set; }
    public SalesChannelType[] ChannelTypes { get; set; } = [];
}
