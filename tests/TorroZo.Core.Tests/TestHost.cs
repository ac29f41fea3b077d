using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using RabbitMQ.Client;
using TorroZo.Stubs.Dns;
using TorroZo.Stubs.Elastic;
using TorroZo.Stubs.Stripe;
using TorroZo.Stubs.Twilio;

namespace TorroZo.Core.Tests;

/// <summary>
/// Loads the test settings and starts the stand-in servers of Elasticsearch, Stripe, Twilio and DNS, pointing their settings where
/// they listen, before any test runs; hands out fresh ids.
/// </summary>
public static class TestHost
{
    [ModuleInitializer]
    public static void Init()
    {
        var core = OeCore.Initialize(Path.Combine(AppContext.BaseDirectory, "settings.json"));
        core.ElasticSearchUri = ElasticStandIn.Start(core.ElasticSearchUri);
        core.StripeApiBase = StripeStandIn.Start(core.StripeApiBase).TrimEnd('/');
        core.TwilioApiBase = TwilioStandIn.Start(core.TwilioApiBase).TrimEnd('/');
        core.DnsServer = DnsStandIn.Start();
    }

    private static long _next = DateTime.UtcNow.Ticks / 10_000 % 1_000_000_000 * 1000;

    /// <summary>An id that no earlier run used, to keep each test's account apart.</summary>
    public static long NewId() => Interlocked.Increment(ref _next);

    /// <summary>Takes the queue's messages; true when one holds all the texts.</summary>
    public static async Task<bool> QueuedAsync(string queue, params string[] texts)
    {
        await using var connection = await new ConnectionFactory { HostName = OeCore.Instance.RabbitMqHostName }.CreateConnectionAsync();
        await using var channel = await connection.CreateChannelAsync();
        var found = false;
        while (await channel.BasicGetAsync(queue, true) is { } message)
            found |= texts.All(Encoding.UTF8.GetString(message.Body.ToArray()).Contains);
        return found;
    }

    /// <summary>The texts of a queued job about the T with the id.</summary>
    public static string[] JobAbout<T>(long id) => [$"\"DataFullClassName\":\"{typeof(T).FullName}\"", $"\"Data\":{id},"];

    /// <summary>Waits up to 20 s for the condition; whether it came true.</summary>
    public static async Task<bool> Until(Func<bool> done)
    {
        for (var i = 0; i < 100 && !done(); i++) await Task.Delay(200);
        return done();
    }

    /// <summary>A listener that the staff chat notices are sent to.</summary>
    public static Listener StaffChat()
    {
        var listener = new Listener();
        OeCore.Instance.StaffChatWebhookUrl = listener.Url;
        return listener;
    }

    /// <summary>A loopback HTTP listener that records the body of each request it is sent.</summary>
    public sealed class Listener : IDisposable
    {
        private HttpListener _listener = new();
        public readonly List<string> Bodies = new();
        /// <summary>Requests answered 500 before the others get 200 with Reply.</summary>
        public int FailFirst;
        public string Reply = "";
        public string Url { get; }

        public Listener()
        {
            for (var attempt = 0; ; attempt++)
                try
                {
                    Url = $"http://127.0.0.1:{20000 + Random.Shared.Next(20000)}/";
                    _listener.Prefixes.Add(Url);
                    _listener.Start();
                    break;
                }
                catch (HttpListenerException) when (attempt < 20)
                {
                    _listener = new HttpListener(); // another run holds the port
                }
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    var context = await _listener.GetContextAsync();
                    using var reader = new StreamReader(context.Request.InputStream);
                    var body = await reader.ReadToEndAsync();
                    int count;
                    lock (Bodies) { Bodies.Add(body); count = Bodies.Count; }
                    context.Response.StatusCode = count > FailFirst ? 200 : 500;
                    await context.Response.OutputStream.WriteAsync(System.Text.Encoding.UTF8.GetBytes(Reply));
                    context.Response.Close();
                }
            });
        }

        public void Dispose() => _listener.Close();
    }
}
