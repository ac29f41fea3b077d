/*
 * A named category of an account's sales channels, placed under ParentCategoryId.
 */
namespace TorroZo.Common.Sales;

public class SalesChannelCategory : BaseEntity
{
    public long AccountId { get; set; }
    public long ParentCategoryId { get; set; }
    public string Name { get; set; }
}
