/*
 * A sales report: the points in Data at the named Interval, plus totals of customers, orders and
 * order value, and counts of cancelled, completed and open orders.
 */
namespace TorroZo.Common.Sales;

public class SalesPerformanceReport
{
    public List<SalesPerformanceData> Data { get; set; }
    public string Interval { get; set; }
    public int CustomerCount { get; set; }
    public int OrderCount { get; set; }
    public int CancelledOrderCount { get; set; }
    public int CompletedOrderCount { get; set; }
    public int OpenOrderCount { get; set; }
    public decimal OrderValue { get; set; }
}
