/*
 * A Stripe customer id stored with the Stripe SDK's setup intent and payment intent objects.
 */
namespace TorroZo.Common.Payments.Stripe;

public class StripePaymentMethodSetting
{
    public string CustomerId { get; set; }
    /// <summary>
    /// The global:: prefix is required because inside this namespace the bare name Stripe would
    /// resolve to TorroZo.Common.Payments.Stripe.
    /// </summary>
    public global::Stripe.SetupIntent SetupIntent { get; set; }
    public global::Stripe.PaymentIntent PaymentIntent { get; set; }
}
