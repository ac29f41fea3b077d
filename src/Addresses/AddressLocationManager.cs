/*
 * Wraps address lookups and two external geocoding services. Location lookups and saves validate
 * their input and hand off to AddressLocationCommand, resolving a country name from CountryManager
 * when only an id is given. Forward and reverse geocoding each build a query path with the
 * configured Google Maps key. Both share one private helper that sends the GET to the configured
 * geocoding endpoint and keeps only the first result. The GeoNames lookup makes its own request
 * and returns every nearby place it receives.
 */
using Newtonsoft.Json.Linq;
using TorroZo.Common.Addresses;
using TorroZo.Core.Countries;
using TorroZo.Data.Addresses;

namespace TorroZo.Core.Addresses;

public class AddressLocationManager
{
    public static async Task<AddressLocation> FindAddressLocationAsync(string locationName, string countryName, int level = 0,
        bool getFirstIfMoreThanOne = false, long countryId = 0)
    {
        // Needs a name, a country id or name, and a non-negative level. Without a country name,
        // the name of the country with that id is looked up.
        if (locationName.IsNotNullOrEmpty() && (countryId > 0 || countryName.IsNotNullOrEmpty()) && level >= 0)
        {
            // If no country with countryId is in the system list, countryName stays null and is
            // still passed on to the command.
            if (countryName.IsNullOrEmpty())
                countryName = (await CountryManager.GetAllCountriesInSystemAsync())?.FirstOrDefault(c => c.Id == countryId)?.Name;
            return await AddressLocationCommand.FindAddressLocationAsync(locationName, countryName, level, getFirstIfMoreThanOne);
        }

        return null;
    }

    public static Task<AddressLocation> GetAddressLocationAsync(long locationId)
    {
        // Non-positive ids return a completed null task without touching the data layer.
        if (locationId > 0)
        {
            return AddressLocationCommand.GetAddressLocationAsync(locationId);
        }

        return Task.FromResult<AddressLocation>(null);
    }

    public static async Task<GoogleGeoAddress> GetGeoAddressAsync(string originAddress, string region = null)
    {
        if (originAddress.IsNotNullOrEmpty())
        {
            var path = $"json?key={OeCore.Instance.GoogleMapApiKey}&address={Uri.EscapeDataString(originAddress)}";
            if (region.IsNotNullOrEmpty())
            {
                path += $"&region={Uri.EscapeDataString(region)}";
            }

            // Both public overloads call with a single string, and C# prefers the candidate that
            // needs no default arguments, so this resolves to the private path overload rather
            // than back into the public one.
            return await GetGeoAddressAsync(path);
        }

        return null;
    }

    public static async Task<GoogleGeoAddress> GetGeoAddressAsync(decimal lat, decimal lng)
    {
        // Invariant formatting keeps a dot as the decimal separator, so 51.5 is written as "51.5"
        // and not "51,5" under a comma culture.
        return await GetGeoAddressAsync(FormattableString.Invariant($"json?key={OeCore.Instance.GoogleMapApiKey}&latlng={lat},{lng}"));
    }

    private static async Task<GoogleGeoAddress> GetGeoAddressAsync(string path)
    {
        using (var rest = new Rest(new Uri(OeCore.Instance.GoogleGeocodingEndpoint)))
        {
            var jsonData = await rest.GetAsync<string>(path);
            if (jsonData.IsNotNullOrEmpty())
            {
                var jsonObj = JObject.Parse(jsonData);
                if (jsonObj.ContainsKey("results"))
                {
                    // Only the first geocoding match is returned; a missing or empty results
                    // array, or an empty response body, yields null.
                    var data = jsonObj["results"].ToObject<GoogleGeoAddress[]>();
                    if (data != null && data.Length > 0)
                    {
                        return data[0];
                    }
                }
            }
        }

        return null;
    }

    public static async Task<GeoName[]> GetGeoNamesAsync(decimal lat, decimal lng, decimal radius)
    {
        using (var rest = new Rest(new Uri(OeCore.Instance.GeoNamesEndpoint)))
        {
            var path = FormattableString.Invariant($"findNearbyPlaceNameJSON?lat={lat}&lng={lng}&radius={radius}&username=YOUR_GEONAMES_USERNAME");
            var jsonData = await rest.GetAsync<string>(path);
            if (jsonData.IsNotNullOrEmpty())
            {
                var jsonObj = JObject.Parse(jsonData);
                if (jsonObj.ContainsKey("geonames"))
                {
                    var data = jsonObj["geonames"].ToObject<GeoName[]>();
                    if (data != null && data.Length > 0)
                    {
                        return data;
                    }
                }
            }
        }

        return null;
    }

    public static async Task<AddressLocationCollection> SaveAddressLocationAsync(
        List<GoogleGeoAddress> addressList)
    {
        return await AddressLocationCommand.SaveAddressLocationAsync(addressList);
    }
}
