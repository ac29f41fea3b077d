/*
 * Covers the legacy Stripe card flow and Stripe Connect account creation through the Stripe.net
 * types, using a shared non-production StripeConfigData. The legacy test creates a customer
 * through a setup intent. A charge is declined until StripeStandIn.Approve is called for that
 * customer, and the charge after that is made without capture.
 */
using Stripe;
using TorroZo.Common.Payments;
using TorroZo.Common.Payments.Stripe;
using TorroZo.Core.Payments.Stripe;
using TorroZo.Core.Payments.StripeConnect;
using TorroZo.Stubs.Stripe;
using Customer = TorroZo.Common.Customers.Customer;

namespace TorroZo.Core.Tests.Payments;

public class StripeTests
{
    private static readonly StripeConfigData Config = new() { IsProduction = false, TestSecretKey = "sk_test", SecretKey = "sk_live" };

    [Fact]
    public async Task LegacyFlowMakesACustomerAndChargesOnlyOnceApproved()
    {
        var setting = await StripeManagerLegacy.CreateNewSetupIntentAsync(Config, new PaymentCardData(),
            new Customer { Id = TestHost.NewId(), PrimaryEmail = "buyer@example.com" });
        Assert.StartsWith("cus_", setting.CustomerId);
        // With IsProduction false the test secret key is chosen over the live one.
        Assert.Equal("sk_test", StripeManagerLegacy.GetStripeApiKey(Config));

        var declined = await Assert.ThrowsAsync<StripeException>(() => StripeManagerLegacy.Charge(Config, setting, 12.34m, "gbp"));
        Assert.Equal("card_declined", declined.StripeError.Code);
        StripeStandIn.Approve(setting.CustomerId);
        var charge = await StripeManagerLegacy.Charge(Config, setting, 12.34m, "gbp", captureImmediately: false);
        // The amount goes out in minor units: 12.34 × 100 = 1234.
        Assert.Equal(1234, charge.Amount);
        Assert.False(charge.Captured);
        // captureImmediately false maps to the payment intent capture method "manual".
        Assert.Equal("manual", (await StripeManager.CreatePaymentIntentAsync(Config, setting, 12.34m, "gbp", captureImmediately: false)).CaptureMethod);
        // With a null config, Charge returns null itself rather than a task, so it is not awaited.
        Assert.Null(StripeManagerLegacy.Charge(null, setting, 1, "gbp"));
    }

    [Fact]
    public async Task ConnectAccountNeedsAnOwner()
    {
        // isManaged false gives a standard account whose email is the first owner.
        var account = await StripeConnectManager.CreateStripeAccountAsync(new OePayConfigData { Owners = ["o@example.com"] }, isManaged: false);
        Assert.Equal("standard", account.Type);
        Assert.Equal("o@example.com", account.Email);
        Assert.Null(await StripeConnectManager.CreateStripeAccountAsync(new OePayConfigData { Owners = [] }));
    }
}
