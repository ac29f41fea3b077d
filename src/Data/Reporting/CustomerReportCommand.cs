/*
 * Summarises one customer's non-deleted sales orders: their count, their sum excluding tax and
 * their sum of tax.
 */
using TorroZo.Common.Reporting;
using TorroZo.Common.Sales;

namespace TorroZo.Data.Reporting;

public static class CustomerReportCommand
{
    /// <summary>The customer's orders placed in the range (a default bound is open), counted and summed.</summary>
    public static async Task<CustomerOrderSummaryReport> GetCustomerOrderSummaryAsync(long customerId, DateTime from, DateTime to)
    {
        // Both bounds are inclusive and each default bound is open; no matching orders gives a
        // count and sums of 0.
        var orders = await EntityStore.ListAsync<SalesOrder>(o => o.CustomerId == customerId && o.Status != EntityStatus.Deleted &&
            (from == default || o.CreatedOnUtc >= from) && (to == default || o.CreatedOnUtc <= to));
        return new CustomerOrderSummaryReport
        {
            CustomerId = customerId, TotalOrderCount = orders.Count,
            TotalOrderValueExclTax = orders.Sum(o => o.OrderTotalExclTax), TotalOrderTax = orders.Sum(o => o.OrderTotalTax)
        };
    }
}
