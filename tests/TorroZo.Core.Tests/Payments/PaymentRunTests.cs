/*
 * Runs PaymentManager.ExecutePaymentAsync through several payment solution types. Setup creates a
 * fresh account, a solution whose settings are the serialized config, a customer, a one-line sales
 * order, a payment method and a pending GBP transaction tied to them. Each test then calls
 * ExecutePaymentAsync repeatedly on the same transaction. Stripe, PayPal and Braintree move from
 * Pending to Paid only after their approval step (StripeStandIn.Approve, PayPalStandIn.Approve or
 * ApproveNonce) has run. Each result comes back as JSON in JsonTransactionResult and is read as a
 * PaymentTransactionResult.
 */
using TorroZo.Common.Customers;
using TorroZo.Common.Directory;
using TorroZo.Common.Payments;
using TorroZo.Common.Payments.Braintree;
using TorroZo.Common.Payments.Paypal;
using TorroZo.Common.Payments.Stripe;
using TorroZo.Common.Payments.Worldpay;
using TorroZo.Common.Sales;
using TorroZo.Core.Payments;
using TorroZo.Core.Currencies;
using TorroZo.Data;
using TorroZo.Extensions;
using TorroZo.Stubs.PayPal;
using TorroZo.Stubs.Stripe;

namespace TorroZo.Core.Tests.Payments;

public class PaymentRunTests
{
    private static async Task<(PaymentSolution, PaymentTransaction)> Setup(PaymentSolutionType type, object config, decimal amount = 20m)
    {
        var accountId = TestHost.NewId();
        // The global currency list must contain GBP, or First throws.
        var currency = (await CurrencyManager.GetTorroZoGlobalCurrenciesAsync()).First(c => c.ThreeLetterCode == "GBP");
        var solution = await EntityStore.InsertAsync(new PaymentSolution { AccountId = accountId, SolutionType = type, SolutionSettingJson = config.JsonSerialize() });
        var customer = await EntityStore.InsertAsync(new Customer { OwnerAccountId = accountId, Name = "Buyer", PrimaryEmail = "b@example.com" });
        // The order subtotal of 1234.5 differs from the transaction amount, 20 by default; the
        // runs below do not need them to agree.
        var order = await EntityStore.InsertAsync(new SalesOrder { AccountId = accountId, CustomerId = customer.Id, CurrencyThreeLetterCode = "GBP",
            ItemsSubtotalExclTax = 1234.5m, OrderItems = [new SalesOrderItem { ItemName = "Thing", Quantity = 1, UnitPriceExclTax = 1234.5m }] });
        // If no method is returned, the transaction below gets PaymentMethodId 0.
        var method = await PaymentMethodManager.CreatePaymentMethodAsync(new PaymentMethod { VendorAccountId = accountId, CustomerId = customer.Id, PaymentSolutionId = solution.Id });
        var transaction = await EntityStore.InsertAsync(new PaymentTransaction { AccountId = accountId, CustomerId = customer.Id, CurrencyId = currency.Id,
            CurrencyThreeLetterCode = "GBP", Amount = amount, PaymentStatus = PaymentStatus.Pending, SalesOrderId = order.Id, PaymentMethodId = method?.Id ?? 0 });
        return (solution, transaction);
    }

    [Fact]
    public async Task Stripe()
    {
        var (solution, t) = await Setup(PaymentSolutionType.Stripe, new StripeConfigData { TestSecretKey = "sk", TestPublishableKey = "pk" });
        // The method made in Setup is the only one for this account and customer, and its settings
        // hold a Stripe setup intent.
        var method = Assert.Single(await PaymentMethodManager.GetPaymentMethodsAsync(0, 0, solution.AccountId, t.CustomerId));
        Assert.Equal((t.PaymentMethodId, PaymentSolutionType.Stripe), (method.Id, method.SolutionType));
        var setting = method.MethodSettingJson.JsonDeserialize<StripePaymentMethodSetting>();
        Assert.StartsWith("seti_", setting.SetupIntent.Id);
        // The first run needs customer action: a payment intent id comes back and the status stays
        // Pending.
        t = await PaymentManager.ExecutePaymentAsync(t, solution, true, true);
        var result = t.JsonTransactionResult.JsonDeserialize<PaymentTransactionResult>();
        Assert.True(result.StripeRequiresAction);
        Assert.StartsWith("pi_", result.PaymentIntentId);
        Assert.Equal(PaymentStatus.Pending, t.PaymentStatus);
        // After the customer is approved, the same call marks the transaction Paid.
        StripeStandIn.Approve(setting.CustomerId);
        t = await PaymentManager.ExecutePaymentAsync(t, solution, true, true);
        Assert.Equal(PaymentStatus.Paid, t.PaymentStatus);
    }

    [Fact]
    public async Task PayPal()
    {
        var (solution, t) = await Setup(PaymentSolutionType.PaypalWebApi, new PaypalWebApiConfigData { ClientId = "c", Secret = "s" }, 20m);
        // The return URL carries a {transId} placeholder; the first run yields a redirect URL for
        // the payer.
        t = await PaymentManager.ExecutePaymentAsync(t, solution, true, true, "http://r/{transId}");
        var result = t.JsonTransactionResult.JsonDeserialize<PaymentTransactionResult>();
        Assert.NotNull(result.ExtractedRedirectUrl);
        // The PayPal payment id is read from the raw JSON result.
        var id = result.JsonResult.JsonDeserialize<PayPal.v1.Payments.Payment>().Id;
        // With the payer id in MetaData the run stays Pending until that payment and payer are
        // approved.
        t.MetaData["payerId"] = "P1";
        t = await PaymentManager.ExecutePaymentAsync(t, solution, true, true);
        Assert.Equal(PaymentStatus.Pending, t.PaymentStatus);
        PayPalStandIn.Approve(id, "P1");
        t = await PaymentManager.ExecutePaymentAsync(t, solution, true, true);
        Assert.Equal(PaymentStatus.Paid, t.PaymentStatus);

        // A second transaction with SalesOrderId cleared still produces a result when run against
        // the first solution.
        var (_, orderless) = await Setup(PaymentSolutionType.PaypalWebApi, new PaypalWebApiConfigData { ClientId = "c", Secret = "s" });
        orderless.SalesOrderId = 0;
        Assert.NotNull((await PaymentManager.ExecutePaymentAsync(orderless, solution, true, true)).JsonTransactionResult);
    }

    [Fact]
    public async Task Others()
    {
        var (solution, t) = await Setup(PaymentSolutionType.Braintree, new BraintreeConfigData { TestMerchantId = "m", TestPublicKey = "p", PrivateKey = "k" });
        // The first Braintree run returns a raw result; later runs pass a nonce in
        // AuthorizationToken.
        t = await PaymentManager.ExecutePaymentAsync(t, solution, true, true);
        Assert.NotNull(t.JsonTransactionResult.JsonDeserialize<PaymentTransactionResult>().JsonResult);
        t.JsonTransactionResult = new PaymentTransactionResult { AuthorizationToken = "nonce-1" }.JsonSerialize();
        t = await PaymentManager.ExecutePaymentAsync(t, solution, true, true);
        Assert.Equal(PaymentStatus.Pending, t.PaymentStatus);
        Braintree.BraintreeGateway.ApproveNonce("nonce-1");
        // The token is set again because the previous run replaced JsonTransactionResult.
        t.JsonTransactionResult = new PaymentTransactionResult { AuthorizationToken = "nonce-1" }.JsonSerialize();
        t = await PaymentManager.ExecutePaymentAsync(t, solution, true, true);
        Assert.Equal(PaymentStatus.Paid, t.PaymentStatus);

        (solution, t) = await Setup(PaymentSolutionType.Worldpay, new WorldpayData { InstallationId = "9" });
        t = await PaymentManager.ExecutePaymentAsync(t, solution, true, true, "http://r/x?y=1");
        // The redirect URL built for Worldpay carries testMode=100.
        Assert.Contains("testMode=100", t.JsonTransactionResult.JsonDeserialize<PaymentTransactionResult>().ExtractedRedirectUrl);
        (solution, t) = await Setup(PaymentSolutionType.GlobalPayments, new GlobalPaymentsWebApiConfigData { MerchantId = "m", Secret = "s" });
        t = await PaymentManager.ExecutePaymentAsync(t, solution, true, true, "http://r");
        // The GlobalPayments result JSON contains a SHA1HASH field.
        Assert.Contains("SHA1HASH", t.JsonTransactionResult.JsonDeserialize<PaymentTransactionResult>().JsonResult);
    }
}
