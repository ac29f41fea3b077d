/*
 * An account's sales channel: its type, category and site, and the currency, customer group and
 * price group ids it starts from by default.
 */
namespace TorroZo.Common.Sales;

public class SalesChannel : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
    public SalesChannelType ChannelType { get; set; }
    public long ChannelCategoryId { get; set; }
    public long AssociatedSiteId { get; set; }
    public long DefaultCurrencyId { get; set; }
    public long DefaultCustomerGroupId { get; set; }
    public long DefaultPriceGroupId { get; set; }
}
