// Plain stand-in for the Google geocoding API (".../json") and the GeoNames API
// ("findNearbyPlaceNameJSON") on 127.0.0.1: it searches the places it has been given.
using System.Globalization;
using Newtonsoft.Json;
using TorroZo.Stubs;

namespace TorroZo.Restme.GoogleUtils;

public class GeoStandIn
{
    public record Place(string Postcode, string Town, string County, string Region, string Country, double Lat, double Lng);

    public static readonly List<Place> Places = new();

    public static LoopbackServer Start(string url) => new(url, (request, _) =>
    {
        var q = request.QueryString;
        lock (Places)
        {
            if (request.Url!.AbsolutePath.EndsWith("findNearbyPlaceNameJSON"))
            {
                double lat = D(q["lat"]), lng = D(q["lng"]), radius = D(q["radius"]);
                return (200, JsonConvert.SerializeObject(new
                {
                    geonames = Places.Select(p => (p, d: Km(p, lat, lng))).Where(x => x.d <= radius).OrderBy(x => x.d)
                        .Select(x => new { name = x.p.Town, countryName = x.p.Country, adminName1 = x.p.Region,
                            lat = x.p.Lat.ToString(CultureInfo.InvariantCulture), lng = x.p.Lng.ToString(CultureInfo.InvariantCulture),
                            distance = x.d.ToString("0.#####", CultureInfo.InvariantCulture) })
                }));
            }

            IEnumerable<Place> found;
            // The key parameter is never checked, whereas Google answers REQUEST_DENIED without a
            // valid one. A latlng lookup returns only the single nearest place, however far away
            // it is.
            if (q["latlng"] is { } latlng)
            {
                var parts = latlng.Split(',');
                found = Places.OrderBy(p => Km(p, D(parts[0]), D(parts[1]))).Take(1);
            }
            else
            {
                var address = Squash(q["address"]);
                // A place is found only where its postcode or town appears in the address, with
                // spaces and case ignored. If the address names any known country, only places in
                // that country are kept.
                found = Places.Where(p => address.Contains(Squash(p.Postcode)) && Squash(p.Postcode).Length > 0 ||
                                          address.Contains(Squash(p.Town)) && Squash(p.Town).Length > 0)
                    .Where(p => !Places.Any(o => address.Contains(Squash(o.Country))) || address.Contains(Squash(p.Country)));
            }

            var results = found.Select(p => new
            {
                formatted_address = string.Join(", ", new[] { p.Town, p.Postcode, p.Country }.Where(s => !string.IsNullOrEmpty(s))),
                address_components = new[]
                {
                    (p.Postcode, "postal_code"), (p.Town, "postal_town"), (p.County, "administrative_area_level_2"),
                    (p.Region, "administrative_area_level_1"), (p.Country, "country")
                }.Where(c => !string.IsNullOrEmpty(c.Item1)).Select(c => new { long_name = c.Item1, short_name = c.Item1, types = new[] { c.Item2 } }),
                geometry = new { location = new { lat = p.Lat, lng = p.Lng } }
            }).ToList();
            return (200, JsonConvert.SerializeObject(new { results, status = results.Count > 0 ? "OK" : "ZERO_RESULTS" }));
        }
    });

    private static double D(string s) => double.Parse(s ?? "0", CultureInfo.InvariantCulture);
    private static string Squash(string s) => (s ?? "").Replace(" ", "").ToLowerInvariant();

    private static double Km(Place p, double lat, double lng)
    {
        double R(double x) => x * Math.PI / 180;
        var a = Math.Pow(Math.Sin(R(p.Lat - lat) / 2), 2) + Math.Cos(R(lat)) * Math.Cos(R(p.Lat)) * Math.Pow(Math.Sin(R(p.Lng - lng) / 2), 2);
        return 6371 * 2 * Math.Asin(Math.Sqrt(a));
    }
}
