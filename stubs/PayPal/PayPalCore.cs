// Replacement of PayPal.Core (PayPal's v1 SDK client): only the members src/ uses. Instead of
// calling PayPal it hands each request to TorroZo.Stubs.PayPal.PayPalStandIn, which keeps the payments.
using BraintreeHttp;
using TorroZo.Stubs.PayPal;

namespace PayPal.Core;

public abstract class PayPalEnvironment(string clientId, string clientSecret, string baseUrl, string webUrl)
{
    public string ClientId { get; } = clientId;
    public string ClientSecret { get; } = clientSecret;
    public string BaseUrl { get; } = baseUrl;
    public string WebUrl { get; } = webUrl;
}

public class LiveEnvironment(string clientId, string clientSecret)
    : PayPalEnvironment(clientId, clientSecret, "https://api.paypal.com", "https://www.paypal.com");

public class SandboxEnvironment(string clientId, string clientSecret)
    : PayPalEnvironment(clientId, clientSecret, "https://api.sandbox.paypal.com", "https://www.sandbox.paypal.com");

public class PayPalHttpClient(PayPalEnvironment environment)
{
    public Task<HttpResponse> Execute<T>(T request) where T : HttpRequest =>
        Task.Run(() => PayPalStandIn.Execute(environment, request));
}
