/*
 * Checks ids before passing payment-method reads and writes to the data command layer, and returns
 * an empty collection or null without calling it when an id is not positive. Creation also looks
 * up the payment solution and the customer. For card-based solution types it asks PaymentManager
 * for card settings, which are serialised onto the method before it is stored.
 */
using TorroZo.Common.Payments;
using TorroZo.Core.Customers;
using TorroZo.Data.Payments;

namespace TorroZo.Core.Payments;

public class PaymentMethodManager
{
    public static Task<PaymentMethodCollection> GetPaymentMethodsAsync(int pageIndex, int pageSize,
                                                                       long vendorAccountId, long customerId = 0)
    {
        // A vendor account id that is not positive yields an empty collection rather than null, so
        // callers can enumerate the result without a null check.
        if (vendorAccountId <= 0) return Task.FromResult(new PaymentMethodCollection());
        return PaymentMethodCommand.GetPaymentMethodsAsync(pageIndex, pageSize, vendorAccountId, customerId);
    }

    public static Task<PaymentMethod> GetPaymentMethodAsync(long paymentMethodId)
    {
        if (paymentMethodId > 0)
            return PaymentMethodCommand.GetPaymentMethodAsync(paymentMethodId);
        return Task.FromResult<PaymentMethod>(null);
    }

    public static async Task<PaymentMethod> CreatePaymentMethodAsync(PaymentMethod paymentMethod,
                                                                     PaymentCardData cardData = null)
    {
        // The lifted comparison is false when paymentMethod is null, so a null argument also
        // returns null here.
        if (!(paymentMethod?.VendorAccountId > 0)) return null;
        if (paymentMethod.PaymentSolutionId <= 0) return null;
        if (paymentMethod.CustomerId <= 0) return null;
        // Status is set on the caller's object before the lookups, so it stays Active even when a
        // later check returns null.
        paymentMethod.Status = EntityStatus.Active;
        var solution = await PaymentSolutionManager.GetPaymentSolutionAsync(paymentMethod.PaymentSolutionId);
        var customer = await CustomerManager.GetCustomerAsync(paymentMethod.CustomerId, false);
        if (customer == null || customer.Id <= 0 || !(solution?.Id > 0)) return null;
        // Card settings are requested for Stripe, PaypalWebApi and StripePaymentIntents solutions,
        // and for any other type only when card data is supplied.
        if (solution.SolutionType == PaymentSolutionType.Stripe ||
            solution.SolutionType == PaymentSolutionType.PaypalWebApi ||
            solution.SolutionType == PaymentSolutionType.StripePaymentIntents ||
            cardData != null)
        {
            var methodSetting = await PaymentManager.CreatePaymentCardDataAsync(solution, cardData, customer);
            // When no settings come back, any MethodSettingJson already on the method is kept and
            // stored as it is.
            if (methodSetting != null) 
                paymentMethod.MethodSettingJson = methodSetting.JsonSerialize();
        }

        return await PaymentMethodCommand.CreatePaymentMethodAsync(paymentMethod);
    }

    public static Task<PaymentMethod> UpdatePaymentMethodAsync(PaymentMethod method)
    {
        if (method != null && method.Id > 0)
            return PaymentMethodCommand.UpdatePaymentMethodAsync(method);
        return Task.FromResult<PaymentMethod>(null);
    }
}
