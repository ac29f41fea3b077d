/*
 * Maps a Google geocoding result through Newtonsoft.Json property names.
 */
using Newtonsoft.Json;

namespace TorroZo.Common.Addresses;

/// <summary>One item of the Google geocoding answer's results[].</summary>
public class GoogleGeoAddress
{
    [JsonProperty("formatted_address")] public string FormattedAddress { get; set; }
    [JsonProperty("address_components")] public List<GoogleGeoAddressComponent> AddressComponents { get; set; } = new();

    /// <summary>
    /// The first component listing the type gives its long name; no match gives null.
    /// </summary>
    public string ComponentName(string type) => AddressComponents?.FirstOrDefault(c => c.Types?.Contains(type) == true)?.LongName;
}
