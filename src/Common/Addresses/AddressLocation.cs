namespace TorroZo.Common.Addresses;

/// <summary>A place of the hierarchy: level 0 country, 1 region/state, 2 county/province, 3 town.</summary>
public class AddressLocation : BaseEntity
{
    public string Name { get; set; }
    public string ShortName { get; set; }
    public int Level { get; set; }
    public string CountryName { get; set; }
    public long ParentLocationId { get; set; }
}
