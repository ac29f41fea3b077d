using TorroZo.Restme.GoogleUtils;
using TorroZo.Stubs;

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
}
