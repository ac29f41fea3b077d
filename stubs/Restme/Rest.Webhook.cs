// Replacement of the maker's TorroZo.Restme client (part): a request of any method with its full response.
using System.Net;
using System.Text;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace TorroZo.Restme;

public class RestFullResponse<T>
{
    public HttpStatusCode StatusCode { get; set; }
    public string DataInString { get; set; }
    public T Data { get; set; }
}

public partial class Rest
{
    public Rest(Uri endpoint, string authorization, RestConfig config, ILogger logger = null) : this(endpoint.ToString(), config)
    {
        if (!string.IsNullOrEmpty(authorization)) AddAuthorizationHeader(authorization);
    }

    /// <summary>Sends the data as JSON (none for GET) with the method to the endpoint joined with the path; any status is answered.</summary>
    public async Task<RestFullResponse<T>> HttpRequestFullAsync<T>(HttpMethod method, string path, object data)
    {
        using var request = new HttpRequestMessage(method, Url(path));
        if (data != null && method != HttpMethod.Get)
            request.Content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
        using var response = await _http.SendAsync(request);
        var body = await response.Content.ReadAsStringAsync();
        return new RestFullResponse<T>
        {
            StatusCode = response.StatusCode, DataInString = body,
            Data = typeof(T) == typeof(string) || response.IsSuccessStatusCode ? Read<T>(body) : default
        };
    }
}
