namespace TorroZo.Data.Languages;

/// <summary>A language enabled for an account or a site (ScopeType names which).</summary>
public class LanguageAssociation : BaseEntity
{
    public string ScopeType { get; set; }
    public long ScopeId { get; set; }
    public long LanguageId { get; set; }
}
