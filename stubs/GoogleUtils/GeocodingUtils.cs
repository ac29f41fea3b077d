// Replacement of the maker's TorroZo.Restme.GoogleUtils geocoding helper: real HTTP to the Google
// geocoding API at Endpoint (a setting may point it at the local stand-in, GeoStandIn).
using Newtonsoft.Json.Linq;
using TorroZo.Restme.GoogleUtils.Models;

namespace TorroZo.Restme.GoogleUtils;

public static class GeocodingUtils
{
    public static string Endpoint { get; set; } = "https://maps.googleapis.com/maps/api/geocode/";

    /// <summary>The first result's country, region, county and town (postal town, else locality); null when none.</summary>
    public static async Task<GeoAddress> GetGeoAddressAsync(string apiKey, string address)
    {
        using var rest = new Rest(Endpoint);
        var json = JObject.Parse(await rest.GetAsync<string>(
            $"json?key={Uri.EscapeDataString(apiKey ?? "")}&address={Uri.EscapeDataString(address ?? "")}"));
        if (json["results"] is not JArray { Count: > 0 } results) return null;
        var components = results[0]["address_components"] as JArray ?? [];
        string Name(string type) => components.FirstOrDefault(c => c["types"]?.Values<string>().Contains(type) == true)?["long_name"]?.ToString();
        return new GeoAddress
        {
            CountryFullName = Name("country"),
            RegionStateFullName = Name("administrative_area_level_1"),
            CountyProvinceFullName = Name("administrative_area_level_2"),
            TownCityFullName = Name("postal_town") ?? Name("locality")
        };
    }
}
