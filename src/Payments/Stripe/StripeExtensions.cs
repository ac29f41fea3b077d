/*
 * Chooses the Stripe secret key by environment and builds a Stripe client from it, using the core
 * instance's API base when an instance exists.
 */
using TorroZo.Common.Payments;
using TorroZo.Common.Payments.Stripe;
using Stripe;

namespace TorroZo.Core.Payments.Stripe;

public static class StripeExtensions
{
    public static string GetStripeApiKey(StripeConfigData stripeConfigData)
    {
        if (stripeConfigData.IsProduction == false)
            return stripeConfigData.TestSecretKey;
        return stripeConfigData.SecretKey;
    }

    public static IStripeClient Client(this StripeConfigData data)
    {
        return new StripeClient(apiKey: GetStripeApiKey(data), apiBase: OeCore.Instance?.StripeApiBase);
    }
}
