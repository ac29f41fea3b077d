namespace TorroZo.Common.Customers.Reports;

public class CustomerSummaryReport
{
    public long AccountId { get; set; }
    public int TotalCustomers { get; set; }
    /// <summary>Customers created within the report's dates.</summary>
    public int NewCustomers { get; set; }
}
