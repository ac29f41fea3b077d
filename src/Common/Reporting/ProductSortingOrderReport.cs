/*
 * An account's products listed with their sort orders.
 */
namespace TorroZo.Common.Reporting;

public class ProductSortingOrderReport
{
    public long AccountId { get; set; }
    public List<ProductSortingOrderReportItem> Items { get; set; } = new();
}
