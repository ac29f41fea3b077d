namespace TorroZo.Common.Addresses;

/// <summary>One item of the GeoNames answer's geonames[].</summary>
public class GeoName
{
    public string Name { get; set; }
    public string CountryName { get; set; }
    public string AdminName1 { get; set; }
    public decimal Lat { get; set; }
    public decimal Lng { get; set; }
    public decimal Distance { get; set; }
}
