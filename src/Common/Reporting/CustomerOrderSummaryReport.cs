/*
 * Per customer: order count, and order totals excluding tax and tax alone.
 */
namespace TorroZo.Common.Reporting;

public class CustomerOrderSummaryReport
{
    public long CustomerId { get; set; }
    public int TotalOrderCount { get; set; }
    public decimal TotalOrderValueExclTax { get; set; }
    public decimal TotalOrderTax { get; set; }
}
