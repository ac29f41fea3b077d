using Stripe;

namespace TorroZo;

public partial class OeCore
{
    /// <summary>Where the Stripe clients send their calls (a local stand-in in the tests).</summary>
    public string StripeApiBase
    {
        get;
        set { field = value; ConfigureStripe(); }
    } = "https://api.stripe.com";

    /// <summary>The platform's own Stripe key, used by the services built without a client (Stripe Connect).</summary>
    public string StripeApiKey
    {
        get;
        set { field = value; ConfigureStripe(); }
    }

    private void ConfigureStripe()
    {
        if (StripeApiKey.IsNotNullOrEmpty())
            StripeConfiguration.StripeClient = new StripeClient(StripeApiKey, apiBase: StripeApiBase);
    }
}
