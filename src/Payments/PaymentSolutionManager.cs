/*
 * Builds a payment solution's provider settings from a JSON payload according to its solution
 * type, then creates or updates the solution through the data command layer. For Stripe Connect it
 * creates or updates a connected account through StripeConnectManager and stores the raw Stripe
 * response. For Stripe and PayPal it stores the serialised key data. Reads return null or an empty
 * collection when the id is not positive, and listing defaults to active solutions.
 */
using Newtonsoft.Json.Linq;
using TorroZo.Common.Payments;
using TorroZo.Common.Payments.Paypal;
using TorroZo.Common.Payments.Stripe;
using TorroZo.Common.Security;
using TorroZo.Core.Payments.StripeConnect;
using TorroZo.Data.Payments;
using Stripe;

namespace TorroZo.Core.Payments;

public class PaymentSolutionManager
{
    public static async Task<PaymentSolution> UpdateOrCreatePaymentSolutionAsync(PaymentSolution solution,
                                                                                 JObject solutionDataString = null,
                                                                                 RemoteUserDetail remoteUserDetail = null)
    {
        // A null solution, or an account id that is not positive, returns null before any provider
        // call.
        if (!(solution?.AccountId > 0)) return null;

        switch (solution.SolutionType)
        {
            case PaymentSolutionType.StripeConnect:
                var configData = solutionDataString?.ToObject<OePayConfigData>();
                // Only an Owners list that is present but empty stops here; a null list passes
                // this check.
                if (configData == null || configData.Owners?.Any() == false) 
                    return null;
                Account connectAccount = null;
                // An existing solution's stored settings must deserialise to a Stripe account with
                // an id, otherwise null is returned and nothing is saved.
                if (solution.Id > 0)
                {
                    var existingSolution = await GetPaymentSolutionAsync(solution.Id);
                    var stripeAccount = existingSolution?.SolutionSettingJson.JsonDeserialize<Account>();
                    if (stripeAccount == null || stripeAccount.Id.IsNullOrEmpty()) return null;
                    connectAccount = await StripeConnectManager.UpdateStripeAccountAsync(configData, stripeAccount);
                }
                else
                {
                    // A new connected account is created only when request details are given; they
                    // record the terms-of-service acceptance IP, user agent and UTC time.
                    if (remoteUserDetail != null)
                    {
                        configData.TosAgreedWithIp = remoteUserDetail.RemoteIp.ToString();
                        configData.TosAgreedWithUserAgent = remoteUserDetail.UserAgent;
                        configData.TosAgreedDateTime = DateTime.UtcNow;
                        connectAccount = await StripeConnectManager.CreateStripeAccountAsync(configData);
                    }
                }

                // If no account came back, SolutionSettingJson keeps its incoming value and the
                // solution is still saved below.
                if (connectAccount?.Id.IsNotNullOrEmpty() == true)
                    solution.SolutionSettingJson = connectAccount.StripeResponse?.Content;
                break;
            case PaymentSolutionType.Stripe:
                var stripeConfigData = solutionDataString?.ToObject<StripeConfigData>();
                // Missing keys break out of the switch instead of returning, so the solution is
                // stored with its incoming settings.
                if (stripeConfigData == null ||
                    !stripeConfigData.PublishableKey.IsNotNullOrEmpty() ||
                    stripeConfigData == null || !stripeConfigData.SecretKey.IsNotNullOrEmpty()) break;
                solution.SolutionSettingJson =
                    stripeConfigData.JsonSerialize();
                break;
            // These three types throw NotSupportedException, and any unlisted type throws
            // ArgumentOutOfRangeException, before anything is stored.
            case PaymentSolutionType.StripeCheckoutSessions:
                throw new NotSupportedException();
            case PaymentSolutionType.StripeFundsIssue:
                throw new NotSupportedException();
            case PaymentSolutionType.StripeTerminal:
                throw new NotSupportedException();
            case PaymentSolutionType.PaypalWebApi:
                var paypalData = solutionDataString?.ToObject<PaypalWebApiConfigData>();

                // As with Stripe, a missing client id or secret leaves the settings as they are,
                // but the solution is still saved.
                if (paypalData == null || !paypalData.ClientId.IsNotNullOrEmpty() ||
                    !paypalData.Secret.IsNotNullOrEmpty()) break;
                solution.SolutionSettingJson = paypalData.JsonSerialize();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        return await PaymentSolutionCommand.UpdateOrCreatePaymentSolutionAsync(solution);
    }

    public static Task<PaymentSolution> GetPaymentSolutionAsync(long solutionId)
    {
        if (solutionId > 0L)
            return PaymentSolutionCommand.GetPaymentSolutionAsync(solutionId);
        return Task.FromResult<PaymentSolution>(null);
    }

    public static Task<PaymentSolutionCollection> GetPaymentSolutionsAsync(long accountId, long siteId = 0L,
                                                                            EntityStatus? status = null)
    {
        if (accountId <= 0L) return Task.FromResult(new PaymentSolutionCollection());
        // Without a status, only active solutions are returned.
        return PaymentSolutionCommand.GetPaymentSolutionsAsync(accountId, siteId, status: status ?? EntityStatus.Active);
    }
}
