/*
 * What a gateway call hands back: the raw JSON, redirect and response URLs, the Stripe public key,
 * setup and payment intent ids with their client secrets, a requires-action flag, and an
 * authorization token and client fingerprint.
 */
namespace TorroZo.Common.Payments;

public class PaymentTransactionResult
{
    public string JsonResult { get; set; }
    public string ExtractedRedirectUrl { get; set; }
    public string ExtractedResponseUrl { get; set; }
    public string StripePublicKey { get; set; }
    public string SetupIntentId { get; set; }
    public string StripeSetupIntentClientSecret { get; set; }
    public string PaymentIntentId { get; set; }
    public string StripePaymentIntentClientSecret { get; set; }
    public bool StripeRequiresAction { get; set; }
    public string AuthorizationToken { get; set; }
    public string ClientFingerprint { get; set; }
}
