/*
 * One geocoding address component, mapped from its JSON names; Types starts as an empty list.
 */
using Newtonsoft.Json;

namespace TorroZo.Common.Addresses;

public class GoogleGeoAddressComponent
{
    [JsonProperty("long_name")] public string LongName { get; set; }
    [JsonProperty("short_name")] public string ShortName { get; set; }
    [JsonProperty("types")] public List<string> Types { get; set; } = new();
}
