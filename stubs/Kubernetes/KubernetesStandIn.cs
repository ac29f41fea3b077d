// Plain stand-in for the Kubernetes API server on 127.0.0.1: keeps the namespaced objects it is sent
// (secrets, ingresses, ...) by path; create, read, replace and delete answer as the API does.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TorroZo.Stubs;

namespace TorroZo.Stubs.Kubernetes;

public static class KubernetesStandIn
{
    private static readonly Dictionary<string, JObject> Objects = new();
    private static long _version;

    public static LoopbackServer Start(string url) => new(url, (request, body) =>
    {
        // /api/v1/namespaces/{ns}/{resource}[/{name}] or /apis/{group}/{version}/namespaces/{ns}/{resource}[/{name}]
        var path = request.Url!.AbsolutePath.TrimEnd('/');
        var parts = path.Split('/');
        var nsAt = Array.IndexOf(parts, "namespaces");
        if (nsAt < 0 || parts.Length < nsAt + 3) return Status(404, "NotFound", path);
        var isItem = parts.Length == nsAt + 4;
        lock (Objects)
        {
            // PUT ignores the resourceVersion it is sent, so a stale one never gives the 409
            // Conflict the API server returns. Listing a collection with GET, PATCH and watch all
            // get 405 here.
            switch (request.HttpMethod)
            {
                case "GET" when isItem:
                    return Objects.TryGetValue(path, out var found) ? (200, found.ToString()) : Status(404, "NotFound", parts[^1]);
                case "DELETE" when isItem:
                    return Objects.Remove(path) ? Status(200, "Success", parts[^1]) : Status(404, "NotFound", parts[^1]);
                case "PUT" when isItem:
                    return Objects.ContainsKey(path) ? Store(path, JObject.Parse(body), parts[nsAt + 1], 200) : Status(404, "NotFound", parts[^1]);
                case "POST" when !isItem:
                    var obj = JObject.Parse(body);
                    var itemPath = $"{path}/{obj["metadata"]?["name"]}";
                    return Objects.ContainsKey(itemPath) ? Status(409, "AlreadyExists", itemPath) : Store(itemPath, obj, parts[nsAt + 1], 201);
                default:
                    return Status(405, "MethodNotAllowed", path);
            }
        }
    });

    private static (int, string) Store(string path, JObject obj, string ns, int status)
    {
        var metadata = (JObject)(obj["metadata"] ??= new JObject());
        metadata["namespace"] = ns;
        metadata["resourceVersion"] = (++_version).ToString();
        metadata["uid"] ??= Guid.NewGuid().ToString();
        metadata["creationTimestamp"] ??= DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
        Objects[path] = obj;
        return (status, obj.ToString());
    }

    private static (int, string) Status(int code, string reason, string name) => (code, JsonConvert.SerializeObject(new
    {
        kind = "Status", apiVersion = "v1", status = code < 300 ? "Success" : "Failure", reason, code, message = $"{reason}: {name}"
    }));

    /// <summary>A kubeconfig reaching the server at the url.</summary>
    public static string KubeConfig(string url) =>
        $"apiVersion: v1\nkind: Config\nclusters:\n- name: local\n  cluster:\n    server: {url.TrimEnd('/')}\n" +
        "contexts:\n- name: local\n  context:\n    cluster: local\n    user: local\ncurrent-context: local\n" +
        "users:\n- name: local\n  user:\n    token: local\n";
}
