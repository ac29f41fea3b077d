namespace TorroZo.Data.Countries;

/// <summary>A country enabled for an account, a site or a sales channel (ScopeType names which).</summary>
public class CountryAssociation : BaseEntity
{
    public string ScopeType { get; set; }
    public long ScopeId { get; set; }
    public long CountryId { get; set; }
}
