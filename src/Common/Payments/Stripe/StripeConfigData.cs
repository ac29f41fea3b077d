/*
 * Stripe settings: a production flag, live publishable and secret keys, and test publishable and
 * secret keys.
 */
namespace TorroZo.Common.Payments.Stripe;

public class StripeConfigData
{
    public bool IsProduction { get; set; }
    public string PublishableKey { get; set; }
    public string SecretKey { get; set; }
    public string TestPublishableKey { get; set; }
    public string TestSecretKey { get; set; }
}
