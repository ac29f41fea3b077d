namespace TorroZo.Common.Domains;

public class DomainName : BaseEntity
{
    public long AccountId { get; set; }
    public long SiteId { get; set; }
    public string RootDomainName { get; set; }
    /// <summary>Its DNS zone is managed by the platform (on Cloudflare).</summary>
    public bool DnsManaged { get; set; }
    /// <summary>One of the platform's own domains, under which sites get sub-domains.</summary>
    public bool IsPlatformDomain { get; set; }
    public string DkimPrivateKey { get; set; }
}
