/*
 * Exercises PaymentSolutionManager.UpdateOrCreatePaymentSolutionAsync, which takes a
 * PaymentSolution and a JObject of gateway settings and returns the stored solution with those
 * settings serialised into SolutionSettingJson. The first test round-trips Stripe keys and shows
 * that a later partial update leaves the stored publishable key as it was. It also shows that
 * listing by account returns only Active solutions, and that some solution types throw. The second
 * test passes owner emails and the caller's RemoteUserDetail for StripeConnect, and there the
 * stored JSON is the created connected account.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using TorroZo.Common.Payments;
using TorroZo.Common.Payments.Stripe;
using TorroZo.Common.Security;
using TorroZo.Core.Payments;
using TorroZo.Extensions;

namespace TorroZo.Core.Tests.Payments;

public class PaymentSolutionTests
{
    [Fact]
    public async Task SolutionsStoreCheckedGatewaySettingsAndListOnlyActiveOnes()
    {
        var accountId = TestHost.NewId();
        var stripe = await PaymentSolutionManager.UpdateOrCreatePaymentSolutionAsync(
            new PaymentSolution { AccountId = accountId, SolutionType = PaymentSolutionType.Stripe, Status = EntityStatus.Active },
            JObject.FromObject(new { PublishableKey = "pk", SecretKey = "sk" }));
        // The secret key is read back through a fresh fetch by id, so this checks what was
        // persisted, not the returned object.
        Assert.Equal("sk", (await PaymentSolutionManager.GetPaymentSolutionAsync(stripe.Id)).SolutionSettingJson
            .JsonDeserialize<StripeConfigData>().SecretKey);

        // This call sends only PublishableKey "pk2", yet the assertion below shows the stored
        // value is still "pk".
        stripe = await PaymentSolutionManager.UpdateOrCreatePaymentSolutionAsync(stripe, JObject.FromObject(new { PublishableKey = "pk2" }));
        Assert.Equal("pk", stripe.SolutionSettingJson.JsonDeserialize<StripeConfigData>().PublishableKey);

        await PaymentSolutionManager.UpdateOrCreatePaymentSolutionAsync(
            new PaymentSolution { AccountId = accountId, SolutionType = PaymentSolutionType.PaypalWebApi, Status = EntityStatus.InActive },
            JObject.FromObject(new { ClientId = "id", Secret = "secret" }));
        // The InActive PayPal solution is saved but not listed, so the account's list holds only
        // the Stripe one.
        Assert.Equal(stripe.Id, Assert.Single(await PaymentSolutionManager.GetPaymentSolutionsAsync(accountId)).Id);

        // StripeTerminal and Cash are rejected with different exception types, and neither call
        // passes settings.
        await Assert.ThrowsAsync<NotSupportedException>(() => PaymentSolutionManager.UpdateOrCreatePaymentSolutionAsync(
            new PaymentSolution { AccountId = accountId, SolutionType = PaymentSolutionType.StripeTerminal }));
        await Assert.ThrowsAsync<ArgumentOutOfRangeException>(() => PaymentSolutionManager.UpdateOrCreatePaymentSolutionAsync(
            new PaymentSolution { AccountId = accountId, SolutionType = PaymentSolutionType.Cash }));
    }

    [Fact]
    public async Task StripeConnectSolutionOpensAnAccountWhenTheTermsWereAccepted()
    {
        var accountId = TestHost.NewId();
        var owners = JObject.FromObject(new { Owners = new[] { "owner@example.com" } });
        var remote = new RemoteUserDetail { RemoteIp = IPAddress.Loopback, UserAgent = "tests" };
        var solution = await PaymentSolutionManager.UpdateOrCreatePaymentSolutionAsync(
            new PaymentSolution { AccountId = accountId, SolutionType = PaymentSolutionType.StripeConnect }, owners, remote);
        var account = JObject.Parse(solution.SolutionSettingJson);
        Assert.StartsWith("acct_", (string)account["id"]);
        Assert.Equal("custom", (string)account["type"]);
        // The terms-of-service IP comes from RemoteUserDetail.RemoteIp, so IPAddress.Loopback
        // appears as 127.0.0.1.
        Assert.Equal("127.0.0.1", (string)account["tos_acceptance"]!["ip"]);

        // With an empty owner list no account is created and the call returns null.
        Assert.Null(await PaymentSolutionManager.UpdateOrCreatePaymentSolutionAsync(
            new PaymentSolution { AccountId = accountId, SolutionType = PaymentSolutionType.StripeConnect },
            JObject.FromObject(new { Owners = Array.Empty<string>() }), remote));
        // Passing the existing solution again, without a RemoteUserDetail, leaves
        // SolutionSettingJson unchanged, so the first account is kept.
        var again = await PaymentSolutionManager.UpdateOrCreatePaymentSolutionAsync(solution, owners);
        Assert.Equal(solution.SolutionSettingJson, again.SolutionSettingJson);
    }
}
