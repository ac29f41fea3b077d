/*
 * Forwards a customer's order summary request to CustomerReportCommand; omitted dates arrive as
 * default DateTime values and are passed on unchanged.
 */
using TorroZo.Common.Reporting;
using TorroZo.Data.Reporting;

namespace TorroZo.Core.Reporting;

public static class CustomerReportManager
{
    public static Task<CustomerOrderSummaryReport> GetCustomerOrderSummaryAsync(long customerId, DateTime fromDateTimeUtc = new DateTime(), DateTime toDateTimeUtc = new DateTime())
    {
        return CustomerReportCommand.GetCustomerOrderSummaryAsync(customerId, fromDateTimeUtc, toDateTimeUtc);
    }
}
