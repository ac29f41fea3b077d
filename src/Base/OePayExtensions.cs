using Stripe;
using TorroZo.Common.Payments;

namespace TorroZo.Core.Communications;

public static class OePayExtensions
{
    /// <summary>A Stripe Connect account for the first owner, with the terms-of-service acceptance.</summary>
    public static AccountCreateOptions ToStripeCreateAccountOptions(this OePayConfigData data) => new()
    {
        Email = data.Owners?.FirstOrDefault(),
        TosAcceptance = data.TosAgreedWithIp.IsNullOrEmpty() ? null : new AccountTosAcceptanceOptions
        {
            Ip = data.TosAgreedWithIp, UserAgent = data.TosAgreedWithUserAgent, Date = data.TosAgreedDateTime
        }
    };
}
