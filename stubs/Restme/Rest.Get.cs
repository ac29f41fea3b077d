// Replacement of the maker's TorroZo.Restme client (part): GET over real HTTP.
namespace TorroZo.Restme;

public partial class Rest
{
    public Rest(Uri endpoint) : this(endpoint.ToString())
    {
    }

    /// <summary>
    /// GETs the endpoint joined with the path: a string is the body as it came, a stream its bytes, else JSON;
    /// nothing (default) when there is nothing at the path, as for a blob not stored yet (a blob container is made
    /// first, as for an upload, since storage refuses a read in a container that does not exist).
    /// </summary>
    public async Task<T> GetAsync<T>(string path = "")
    {
        if (Config.AzureStorageConnectionString != null) await ContainerAsync();
        using var response = await _http.GetAsync(Url(path));
        if (response.StatusCode == System.Net.HttpStatusCode.NotFound) return default;
        response.EnsureSuccessStatusCode();
        if (typeof(Stream).IsAssignableFrom(typeof(T)))
        {
            var stream = new MemoryStream();
            await response.Content.CopyToAsync(stream);
            stream.Position = 0;
            return (T)(object)stream;
        }

        return Read<T>(await response.Content.ReadAsStringAsync());
    }
}
