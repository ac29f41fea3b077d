/*
 * The paging and filters of an order search: the account, an optional date range and an optional
 * entity status.
 */
namespace TorroZo.Common.Sales;

public class SalesOrderQuery
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public long AccountId { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public EntityStatus? Status { get; set; }
}
