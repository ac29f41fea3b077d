using Newtonsoft.Json.Linq;
using TorroZo.Common.Addresses;
using TorroZo.Data.Addresses;

namespace TorroZo.Core.Addresses;

public class AddressLocationManager
{
    public static Task<AddressLocation> FindAddressLocationAsync(string locationName, string countryName, int level = 0,
        bool getFirstIfMoreThanOne = false, long countryId = 0)
    {
        // Needs a name, a country id or name, and a non-negative level. countryId only passes this
        // check and is not sent to the lookup.
        if (locationName.IsNotNullOrEmpty() && (countryId > 0 || countryName.IsNotNullOrEmpty()) && level >= 0)
        {
            return AddressLocationCommand.FindAddressLocationAsync(locationName, countryName, level, getFirstIfMoreThanOne);
        }

        return Task.FromResult<AddressLocation>(null);
    }

    public static Task<AddressLocation> GetAddressLocationAsync(long locationId)
    {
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
            // The address is put into the query string without URL encoding.
            var path = $"json?key={OeCore.Instance.GoogleMapApiKey}&address={originAddress}";
            if (region.IsNotNullOrEmpty())
            {
                path += $"&region={region}";
            }

            return await GetGeoAddressAsync(path);
        }

        return null;
    }

    public static async Task<GoogleGeoAddress> GetGeoAddressAsync(decimal lat, decimal lng)
    {
        // Decimals use the current culture's format, which may write a comma as the decimal
        // separator.
        return await GetGeoAddressAsync($"json?key={OeCore.Instance.GoogleMapApiKey}&latlng={lat},{lng}");
    }

    /// <summary>
    /// Takes a path relative to the Google Geocoding base URL and returns only the first result, or
    /// null when there are none.
    /// </summary>
    public static async Task<GoogleGeoAddress> GetGeoAddressAsync(string path)
    {
        using (var rest = new Rest(new Uri(OeCore.Instance.GoogleGeocodingEndpoint)))
        {
            var jsonData = await rest.GetAsync<string>(path);
            if (jsonData.IsNotNullOrEmpty())
            {
                var jsonObj = JObject.Parse(jsonData);
                if (jsonObj.ContainsKey("results"))
                {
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

    /// <summary>
    /// Returns every nearby place from GeoNames, or null when the response has none.
    /// </summary>
    public static async Task<GeoName[]> GetGeoNamesAsync(decimal lat, decimal lng, decimal radius)
    {
        using (var rest = new Rest(new Uri(OeCore.Instance.GeoNamesEndpoint)))
        {
            var path = $"findNearbyPlaceNameJSON?lat={lat}&lng={lng}&radius={radius}&username=YOUR_GEONAMES_USERNAME";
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
