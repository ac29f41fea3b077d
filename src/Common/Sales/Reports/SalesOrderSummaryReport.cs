namespace TorroZo.Common.Sales.Reports;

/// <summary>An account's orders over a period: how many, of how many customers, and their value by order status.</summary>
public class SalesOrderSummaryReport
{
    public int OrderCount { get; set; }
    public int CustomerCount { get; set; }
    public decimal OrderValue { get; set; }
    public Dictionary<OrderStatus, int> OrderCountByStatus { get; set; } = new();
}
