/*
 * Queries and stores DomainName rows through EntityStore, filtering them in memory, and creates
 * DKIM signing keys on demand. Lookups by root name compare case-insensitively and return the
 * first match in id order. The DKIM path reads the domain by name. Only when no key is stored and
 * creation is asked for does it make an RSA key, write it as PEM into the domain and update the
 * stored row.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using TorroZo.Common.Domains;

namespace TorroZo.Data.Domains;

public static class DomainNameCommand
{
    public static async Task<DomainNameCollection> GetPlatformDomainsAsync() =>
        (await EntityStore.ListAsync<DomainName>(d => d.IsPlatformDomain)).ToCollection<DomainName, DomainNameCollection>();

    /// <summary>0 or null filters nothing; the match expression may hold * or % wildcards, else it is a contains match.</summary>
    public static async Task<DomainNameCollection> GetDomainsAsync(int pageIndex, int pageSize, long accountId, long siteId,
        string rootDomainName, string domainMatchExpression, bool? dnsManaged, EntityStatus? status)
    {
        // Escaping first keeps dots and other regex characters literal; Regex.Escape turns * into
        // \* which is then widened to .*, while % is not escaped and is replaced directly. E.g.
        // "*.shop.com" becomes ^.*\.shop\.com$, which matches "a.shop.com" but not "shop.com".
        var pattern = domainMatchExpression.IsNullOrEmpty() ? null
            : new Regex("^" + Regex.Escape(domainMatchExpression).Replace("\\*", ".*").Replace("%", ".*") + "$", RegexOptions.IgnoreCase);
        // The regex is used only when the expression holds a wildcard; otherwise the match is a
        // case-insensitive contains on the root name. Results are ordered by root name before
        // paging.
        return (await EntityStore.ListAsync<DomainName>(d => (accountId <= 0 || d.AccountId == accountId) && (siteId <= 0 || d.SiteId == siteId) &&
                (rootDomainName.IsNullOrEmpty() || string.Equals(d.RootDomainName, rootDomainName, StringComparison.OrdinalIgnoreCase)) &&
                (pattern == null || (domainMatchExpression.IndexOfAny(['*', '%']) >= 0 ? pattern.IsMatch(d.RootDomainName ?? "") : d.RootDomainName.MatchesKeywords(domainMatchExpression))) &&
                (dnsManaged == null || d.DnsManaged == dnsManaged) && (status == null || d.Status == status)))
            .OrderBy(d => d.RootDomainName).Page<DomainName, DomainNameCollection>(pageIndex, pageSize);
    }

    public static Task<DomainName> GetDomainAsync(long id) => EntityStore.GetAsync<DomainName>(id);

    public static async Task<DomainName> GetDomainAsync(string rootName) =>
        (await EntityStore.ListAsync<DomainName>(d => string.Equals(d.RootDomainName, rootName, StringComparison.OrdinalIgnoreCase))).FirstOrDefault();

    public static Task<DomainName> CreateDomainAsync(DomainName domain) => EntityStore.InsertAsync(domain);
    public static Task<DomainName> UpdateDomainAsync(DomainName domain) => EntityStore.UpdateAsync(domain);

    /// <summary>The domain's stored DKIM key (PEM); when it has none and asked to, a new RSA 2048 key is made and stored.</summary>
    public static async Task<string> GetDomainDkimPrivateKeyAsync(string lowerDomain, bool createIfNotExist)
    {
        var domain = await GetDomainAsync(lowerDomain);
        // Returns the stored key when one exists, null for an unknown domain, and the stored
        // value, possibly null or empty, when creation is not asked for.
        if (domain == null || domain.DkimPrivateKey.IsNotNullOrEmpty() || !createIfNotExist) return domain?.DkimPrivateKey;
        // The key is exported as PKCS#1 PEM and is returned only if the update finds the row;
        // otherwise the result is null.
        using var rsa = RSA.Create(2048);
        domain.DkimPrivateKey = rsa.ExportRSAPrivateKeyPem();
        return (await UpdateDomainAsync(domain))?.DkimPrivateKey;
    }
}
