namespace TorroZo.Common.Directory;

/// <summary>The scope (a site, else the account) whose enabled languages are read or replaced.</summary>
public class LanguageAssociationData
{
    public long AccountId { get; set; }
    public long SiteId { get; set; }
    public LanguageCollection Languages { get; set; }
}
