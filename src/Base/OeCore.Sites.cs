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
