using TorroZo.Restme.GoogleUtils;
using TorroZo.Common.Systems;
using TorroZo.Core.Settings;
using TorroZo.Stubs;
using TorroZo.Stubs.Kubernetes;

namespace TorroZo.Core.Tests;

/// <summary>Starts, once per run, the stand-in hosts that the settings point at, and seeds the places the tests geocode.</summary>
public static class SiteStandIns
{
    private static readonly Lazy<LoopbackServer> Geo = new(() =>
    {
        lock (GeoStandIn.Places)
            GeoStandIn.Places.AddRange([
                new("SW1A 1AA", "London", "Westminster", "England", "United Kingdom", 51.501, -0.1416),
                new("OX1 1DP", "Oxford", "Oxfordshire", "England", "United Kingdom", 51.752, -1.2577)
            ]);
        var server = GeoStandIn.Start(OeCore.Instance.GoogleGeocodingEndpoint);
        OeCore.Instance.GoogleGeocodingEndpoint = server.Url;
        OeCore.Instance.GeoNamesEndpoint = new Uri(new Uri(server.Url), "/").ToString();
        return server;
    });

    public static void StartGeo() => _ = Geo.Value;

    public const string IngressTemplate = "apiVersion: networking.k8s.io/v1\nkind: Ingress\nmetadata:\n  name: \"{{DOMAIN}}\"\n" +
        "spec:\n  rules:\n  - host: \"{{DOMAIN}}\"\n";

    private static readonly Lazy<LoopbackServer> Kubernetes = new(() =>
    {
        var server = KubernetesStandIn.Start("http://127.0.0.1:18092/");
        SystemSettingManager.UpdateSettingAsync(new SystemSetting
            { Name = OeCore.SettingNames.Kubernetes.KubernetesConfig, Value = KubernetesStandIn.KubeConfig(server.Url) }, true).Wait();
        SystemSettingManager.UpdateSettingAsync(new SystemSetting
            { Name = OeCore.SettingNames.Kubernetes.OSites.SiteIngressTemplate, Value = IngressTemplate }, true).Wait();
        return server;
    });

    /// <summary>Starts the cluster stand-in and stores the kubeconfig reaching it and the ingress template as system settings.</summary>
    public static void StartKubernetes() => _ = Kubernetes.Value;
}
