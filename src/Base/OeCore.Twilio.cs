using Twilio.Clients;
using Twilio.Http;

namespace TorroZo;

public partial class OeCore
{
    private static readonly System.Net.Http.HttpClient TwilioHttp = new(new TwilioApiBaseHandler());

    /// <summary>Where the Twilio client sends its calls (a local stand-in in the tests).</summary>
    public string TwilioApiBase { get; set; } = "https://api.twilio.com";

    /// <summary>A Twilio client with the account's credentials whose calls go to TwilioApiBase.</summary>
    public ITwilioRestClient NewTwilioRestClient() =>
        new TwilioRestClient(TwilioAccountSid, TwilioAuthToken, httpClient: new SystemNetHttpClient(TwilioHttp));

    /// <summary>Sends each request to TwilioApiBase with the path that the Twilio package built.</summary>
    private sealed class TwilioApiBaseHandler() : DelegatingHandler(new HttpClientHandler())
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken token)
        {
            request.RequestUri = new Uri(new Uri(Instance.TwilioApiBase), request.RequestUri!.PathAndQuery);
            return base.SendAsync(request, token);
        }
    }
}
