// Replacement of the maker's TorroZo.Restme.GoogleUtils (model): the place names of one geocoding result.
namespace TorroZo.Restme.GoogleUtils.Models;

public class GeoAddress
{
    public string CountryFullName { get; set; }
    public string RegionStateFullName { get; set; }
    public string CountyProvinceFullName { get; set; }
    public string TownCityFullName { get; set; }
}
