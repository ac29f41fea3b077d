using System.Net;
using System.Runtime.CompilerServices;

namespace TorroZo.Core.Tests;

/// <summary>Loads the test settings once (the stand-in hosts may load them first), before any test runs, and hands out fresh ids.</summary>
public static class TestHost
{
    [ModuleInitializer]
    public static void Init() { if (OeCore.Instance == null) OeCore.Initialize(Path.Combine(AppContext.BaseDirectory, "settings.json")); }

    private static long _next = DateTime.UtcNow.Ticks / 10_000 % 1_000_000_000 * 1000;

    /// <summary>An id that no earlier run used, to keep each test's account apart.</summary>
    public static long NewId() => Interlocked.Increment(ref _next);

    /// <summary>A loopback HTTP listener that records the body of each request it is sent.</summary>
    public sealed class Listener : IDisposable
    {
        private readonly HttpListener _listener = new();
        public readonly List<string> Bodies = new();
        /// <summary>Requests answered 500 before the others get 200 with Reply.</summary>
        public int FailFirst;
        public string Reply = "";
        public string Url { get; }

        public Listener()
        {
            var port = 20000 + Random.Shared.Next(20000);
            Url = $"http://127.0.0.1:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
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
