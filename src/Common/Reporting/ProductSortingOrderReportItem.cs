/*
 * One product's id, name and sort order.
 */
namespace TorroZo.Common.Reporting;

public class ProductSortingOrderReportItem
{
    public long ProductId { get; set; }
    public string Name { get; set; }
    public long SortOrder { get; set; }
}
