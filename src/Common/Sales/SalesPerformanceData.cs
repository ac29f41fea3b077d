/*
 * One dated, indexed point of a sales series: customers, orders and order value.
 */
namespace TorroZo.Common.Sales;

public class SalesPerformanceData
{
    public int Index { get; set; }
    public DateTime Date { get; set; }
    public int CustomerCount { get; set; }
    public int OrderCount { get; set; }
    public decimal OrderValue { get; set; }
}
