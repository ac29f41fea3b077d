// Replacement of the maker's TorroZo.Restme client library (not served by any registry): only the
// members that src/ calls, doing real HTTP with HttpClient and JSON with Newtonsoft.Json.
using System.Text;
using Newtonsoft.Json;

namespace TorroZo.Restme;

public enum RestMode
{
    Basic,
    SynchronousExecution,
    Async,
    Redis
}

public partial class RestConfig
{
    public RestMode OperationMode { get; set; }
}

public partial class Rest : IDisposable
{
    private readonly HttpClient _http = new();

    public Rest(string endpoint, RestConfig config = null)
    {
        Endpoint = endpoint;
        Config = config ?? new RestConfig();
    }

    public string Endpoint { get; }
    public RestConfig Config { get; }

    /// <summary>A bare token goes as a bearer token; a value with its scheme goes as it is.</summary>
    public void AddAuthorizationHeader(string value) =>
        _http.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", value.Contains(' ') ? value : $"Bearer {value}");

    /// <summary>POSTs the payload as JSON to the endpoint joined with the path; a string result is the body as it came.</summary>
    public async Task<T> PostAsync<T>(string path, object payload)
    {
        using var content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
        using var response = await _http.PostAsync(Url(path), content);
        var body = await response.Content.ReadAsStringAsync();
        response.EnsureSuccessStatusCode();
        return Read<T>(body);
    }

    /// <summary>The endpoint joined with the path (the endpoint itself for none).</summary>
    private string Url(string path) => string.IsNullOrEmpty(path) ? Endpoint : $"{Endpoint.TrimEnd('/')}/{path.TrimStart('/')}";

    /// <summary>A string result is the body as it came; any other is read from JSON.</summary>
    private static T Read<T>(string body) => typeof(T) == typeof(string) ? (T)(object)body : JsonConvert.DeserializeObject<T>(body);

    public void Dispose() => _http.Dispose();
}
