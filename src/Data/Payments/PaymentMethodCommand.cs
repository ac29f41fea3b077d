/*
 * Reads and writes saved payment methods. Each method returned is first passed through Joined,
 * which copies the SolutionType of its PaymentSolution onto it. Listing pages the vendor account's
 * methods first and joins only that page. Each returned method therefore costs one extra solution
 * read.
 */
using TorroZo.Common.Payments;

namespace TorroZo.Data.Payments;

public static class PaymentMethodCommand
{
    /// <summary>The vendor account's saved methods (of one customer when customerId > 0), with their solution's type.</summary>
    public static async Task<PaymentMethodCollection> GetPaymentMethodsAsync(int pageIndex, int pageSize, long vendorAccountId,
        long customerId = 0)
    {
        // A customerId of 0 or less lists the methods of every customer of the vendor account.
        var page = (await EntityStore.ListAsync<PaymentMethod>(m => m.VendorAccountId == vendorAccountId
                && (customerId <= 0 || m.CustomerId == customerId)))
            .Page<PaymentMethod, PaymentMethodCollection>(pageIndex, pageSize);
        foreach (var method in page) await Joined(method);
        return page;
    }

    public static async Task<PaymentMethod> GetPaymentMethodAsync(long paymentMethodId) =>
        await Joined(await EntityStore.GetAsync<PaymentMethod>(paymentMethodId));

    public static async Task<PaymentMethod> CreatePaymentMethodAsync(PaymentMethod method) =>
        await Joined(await EntityStore.InsertAsync(method));

    public static async Task<PaymentMethod> UpdatePaymentMethodAsync(PaymentMethod method) =>
        await Joined(await EntityStore.UpdateAsync(method));

    private static async Task<PaymentMethod> Joined(PaymentMethod method)
    {
        // A null method, or a solution id that finds no record, leaves SolutionType as it was.
        if (method != null && await EntityStore.GetAsync<PaymentSolution>(method.PaymentSolutionId) is { } solution)
            method.SolutionType = solution.SolutionType;
        return method;
    }
}
