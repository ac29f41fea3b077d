// Helper of the plain stand-in servers in stubs/: an HttpListener on 127.0.0.1 handing each request
// to a handler that answers with a status and a JSON body (with the headers given, on every answer).
using System.Net;
using System.Text;

namespace TorroZo.Stubs;

public sealed class LoopbackServer : IDisposable
{
    private HttpListener _listener = new();

    /// <summary>Listens on the port of the url given (another free port when it is taken); Url tells where.</summary>
    public LoopbackServer(string url, Func<HttpListenerRequest, string, (int Status, string Body)> handler,
        IReadOnlyDictionary<string, string> headers = null)
    {
        var port = new Uri(url).Port;
        for (var attempt = 0; ; attempt++)
        {
            try
            {
                _listener.Prefixes.Clear();
                _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
                _listener.Start();
                break;
            }
            catch (HttpListenerException) when (attempt < 20)
            {
                _listener = new HttpListener(); // a listener that failed to start is disposed
                port = 20000 + Random.Shared.Next(20000);
            }
        }

        Url = new UriBuilder(url) { Host = "127.0.0.1", Port = port }.Uri.ToString();
        _ = Task.Run(async () =>
        {
            while (_listener.IsListening)
            {
                var context = await _listener.GetContextAsync();
                _ = Task.Run(() =>
                {
                    using var reader = new StreamReader(context.Request.InputStream);
                    (int Status, string Body) answer;
                    try { answer = handler(context.Request, reader.ReadToEnd()); }
                    catch (Exception e) { answer = (500, e.Message); }
                    var bytes = Encoding.UTF8.GetBytes(answer.Body ?? "");
                    context.Response.StatusCode = answer.Status;
                    context.Response.ContentType = "application/json";
                    foreach (var (name, value) in headers ?? new Dictionary<string, string>()) context.Response.Headers[name] = value;
                    context.Response.OutputStream.Write(bytes);
                    context.Response.Close();
                });
            }
        });
    }

    public string Url { get; }

    public void Dispose() => _listener.Close();
}
