using System.Net;
using DnsClient;
using TorroZo.Common.Sites;
using TorroZo.Restme.GoogleUtils;

namespace TorroZo;

/// <summary>Settings of addresses, domains, mail accounts and the cluster.</summary>
public partial class OeCore
{
    public string GoogleMapApiKey { get; set; }

    /// <summary>Google geocoding API base; also the endpoint of the Restme GeocodingUtils.</summary>
    public string GoogleGeocodingEndpoint
    {
        get => GeocodingUtils.Endpoint;
        set => GeocodingUtils.Endpoint = value;
    }

    public string GeoNamesEndpoint { get; set; } = "http://api.geonames.org/";
    public string WildDuckServerEndpoint { get; set; }
    public string WildDuckServerApiKey { get; set; }
    public string CloudflareAccountName { get; set; }
    public string CloudflareGlobalApiKey { get; set; }
    /// <summary>The DNS server ("host:port") of the MX and domain record lookups (null: the machine's resolvers).</summary>
    public string DnsServer { get; set; }
    private LookupClient _dnsLookup;
    public LookupClient DnsLookup => _dnsLookup ??= DnsServer.IsNullOrEmpty() ? new LookupClient() : new LookupClient(IPEndPoint.Parse(DnsServer));
    /// <summary>The platform operator's own account.</summary>
    public long TorroZoAccountId { get; set; }


    /// <summary>
    /// The URL of a content: its type's folder, then the name as a slug ("/posts/my-first-post"), or the id when
    /// standardized or nameless ("/products/42").
    /// </summary>
    public static string GetContentUrl(OSiteContentType contentType, string name, long id, bool standardized)
    {
        var slug = standardized ? null : name.ToSeoFriendly();
        var folder = contentType switch
        {
            OSiteContentType.Page => "",
            OSiteContentType.Post => "/posts",
            OSiteContentType.PostCategory => "/blog",
            OSiteContentType.ProductCategory => "/categories",
            OSiteContentType.Product => "/products",
            OSiteContentType.NewsPage => "/news",
            OSiteContentType.Forum => "/forums",
            OSiteContentType.PromotionCoupon => "/promotions",
            OSiteContentType.File => "/files",
            _ => "/" + contentType.ToString().ToLowerInvariant()
        };
        return $"{folder}/{(slug.IsNullOrEmpty() ? id.ToString() : slug)}";
    }
}

public partial class OeCore
{
    /// <summary>Names of the system settings the code reads.</summary>
    public static partial class SettingNames
    {
        public static class Kubernetes
        {
            public const string KubernetesConfig = "Kubernetes.KubernetesConfig";

            public static class OSites
            {
                public const string SiteIngressTemplate = "Kubernetes.OSites.SiteIngressTemplate";
            }
        }
    }
}
