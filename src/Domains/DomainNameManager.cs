/*
 * Manages domain names by reading and saving them through DomainNameCommand, which sits in the
 * data layer. Create and update first check for an account and a root name. The DKIM path reads
 * the stored key and, when asked, registers it with WdDkimApi and writes the returned TXT record
 * into the matching Cloudflare zone. DNS verification compares what the Cloudflare zone declares
 * against live answers from the shared DNS lookup client.
 */
using CloudFlare.Client;
using CloudFlare.Client.Api.Result;
using CloudFlare.Client.Api.Zones;
using CloudFlare.Client.Api.Zones.DnsRecord;
using CloudFlare.Client.Enumerators;
using DnsClient;
using DnsClient.Protocol;
using TorroZo.Common.Domains;
using TorroZo.Core.Messaging;
using TorroZo.Core.Platform;
using TorroZo.Data.Domains;
using TorroZo.Restme.WildDuck.Apis;
using TorroZo.Restme.WildDuck.Models.Dkim.TransferObjects;

namespace TorroZo.Core.Domains;

public class DomainNameManager
{
    public static async Task<DomainNameCollection> GetPlatformDomainsAsync()
        => await DomainNameCommand.GetPlatformDomainsAsync();

    public static async Task<DomainNameCollection> GetDomainsAsync(int pageIndex, int pageSize,
        long accountId = 0, long siteId = 0, string rootDomainName = null, string domainMatchExpression = null,
        bool? dnsManaged = null, EntityStatus? status = null)
        => await DomainNameCommand.GetDomainsAsync(pageIndex, pageSize, accountId, siteId, rootDomainName,
            domainMatchExpression, dnsManaged, status);

    public static async Task<DomainName> GetDomainAsync(long domainNameId)
        => await DomainNameCommand.GetDomainAsync(domainNameId);

    public static async Task<DomainName> GetDomainAsync(string domainRootName)
        => await DomainNameCommand.GetDomainAsync(domainRootName);

    /// <summary>
    /// With either flag set it also pushes the key to the mail server and publishes its TXT record
    /// in Cloudflare, but the value returned is always the stored key, never anything from those
    /// remote calls.
    /// </summary>
    public static async Task<string> GetDomainDkimPrivateKeyAsync(string domainName,
        bool createDkimPrivateKeyIfNotExist = false,
        bool createDnsRecordIfNotExist = false)
    {
        // A null or empty name returns null before any store or remote call.
        if (domainName.IsNullOrEmpty())
            return null;

        // The same lower-cased string is the store key, the mail-server domain and the
        // case-sensitive zone name compared further down.
        domainName = domainName?.ToLower();

        var privateKey = await DomainNameCommand
            .GetDomainDkimPrivateKeyAsync(domainName, createDkimPrivateKeyIfNotExist);

        // A key was found and no remote work was asked for. With both flags false and no key,
        // control skips the block below and returns that same empty value.
        if (privateKey.IsNotNullOrEmpty() && !createDkimPrivateKeyIfNotExist && !createDnsRecordIfNotExist)
            return privateKey;

        DkimInfoResult wdDkimInformation = null;
        if (createDkimPrivateKeyIfNotExist || createDnsRecordIfNotExist)
        {
            var domainInfo = await GetDomainAsync(domainName);
            // Remote setup happens only for a domain the store knows and whose DNS is managed;
            // otherwise wdDkimInformation stays null and the DNS step is skipped.
            if (domainInfo is { Id: > 0, DnsManaged: true })
            {
                var existingId = await WdDkimApi
                    .GetDkimIdByDomainAsync(MailAccountManager.WdApi, domainName);

                // A DKIM entry is registered only when the mail server has none and there is a
                // stored key to give it; an existing entry is instead read back by id, when a DNS
                // record is wanted, for its TXT name and value.
                if (existingId.IsNullOrEmpty() && privateKey.IsNotNullOrEmpty())
                {
                    wdDkimInformation = await WdDkimApi.CreateDkimAsync(MailAccountManager.WdApi,
                        new CreateDkimRequest()
                        {
                            Domain = domainName,
                            PrivateKey = privateKey,
                            Selector = "torrozo"
                        });
                }
                else if (createDnsRecordIfNotExist)
                {
                    wdDkimInformation = await WdDkimApi.GetDkimKeyAsync(MailAccountManager.WdApi, existingId);
                }
            }

            // The Cloudflare step needs a DKIM entry with an id, whether just created or read
            // back.
            if (createDnsRecordIfNotExist && wdDkimInformation?.Id.IsNotNullOrEmpty() == true)
            {
                // lookup cloudflare zone
                using var cloudFlareClient =
                    new CloudFlareClient(OeCore.Instance.CloudflareAccountName,
                        OeCore.Instance.CloudflareGlobalApiKey);
                var zoneResult = await cloudFlareClient.Zones.GetAsync(new ZoneFilter()
                {
                    Name = domainName,
                });

                // The exact name is checked again after filtering, so only a zone for this very
                // domain is used.
                var zoneFound = zoneResult?.Result?.FirstOrDefault(item => item.Name.Equals(domainName));
                if (zoneFound?.Id.IsNotNullOrEmpty() == true)
                {
                    // The record name is made relative by removing the domain from it. For
                    // example, "torrozo._domainkey.example.com" becomes "torrozo._domainkey.".
                    var matchResult = await cloudFlareClient.Zones.DnsRecords.GetAsync(zoneFound.Id,
                        new DnsRecordFilter()
                        {
                            Name = wdDkimInformation.DnsTxt.Name.Replace(domainName, string.Empty),
                            Type = DnsRecordType.Txt
                        });
                    // If the record lookup fails, nothing is written and the stored key is still
                    // returned.
                    if (matchResult?.Success == true)
                    {
                        if (matchResult.Result.Count > 0)
                        {
                            // Only the first matching TXT record is updated: its content becomes
                            // the mail server's value, proxying is turned off and its TTL is kept.
                            var existingDnsEntry = matchResult.Result.FirstOrDefault();
                            existingDnsEntry.Content = wdDkimInformation.DnsTxt.Value;
                            await cloudFlareClient.Zones.DnsRecords.UpdateAsync(existingDnsEntry.ZoneId,
                                existingDnsEntry.Id,
                                new ModifiedDnsRecord()
                                {
                                    Name = existingDnsEntry.Name,
                                    Content = existingDnsEntry.Content,
                                    Type = existingDnsEntry.Type,
                                    Proxied = false,
                                    Ttl = existingDnsEntry.Ttl
                                });
                        }
                        else
                        {
                            // create new entry
                            await cloudFlareClient.Zones.DnsRecords.AddAsync(zoneFound.Id,
                                new NewDnsRecord()
                                {
                                    Name = wdDkimInformation.DnsTxt.Name.Replace(domainName, string.Empty),
                                    Type = DnsRecordType.Txt,
                                    Content = wdDkimInformation.DnsTxt.Value
                                });
                        }
                    }
                }
            }
        }

        return privateKey;
    }

    public static async Task<DomainName> CreateDomainAsync(DomainName domain)
    {
        // Creation needs a non-null domain with a positive account id and a root name; anything
        // else returns null without touching the store.
        if (domain?.AccountId > 0 && domain != null && domain.RootDomainName.IsNotNullOrEmpty())
            return await DomainNameCommand.CreateDomainAsync(domain);
        return null;
    }

    public static async Task<DomainName> UpdateDomainAsync(DomainName domain)
    {
        if (domain != null && domain.Id > 0 && domain?.AccountId > 0 && domain != null &&
            domain.RootDomainName.IsNotNullOrEmpty())
            return await DomainNameCommand.UpdateDomainAsync(domain);
        return null;
    }

    /// <summary>
    /// Applies the Kubernetes ingress for each of the site's domains in the "default" namespace,
    /// one after another.
    /// </summary>
    public static async Task<DomainNameCollection> RefreshSiteAssociationsAsync(long siteId)
    {
        var domains = await GetDomainsAsync(0, 0, 0, siteId);

        var attachedDomains = new DomainNameCollection();
        if (domains?.Count > 0)
        {
            foreach (var domain in domains)
            {
                var attached = await KubernetesManager.ApplySiteDomainIngressAsync(domain.RootDomainName, "default");
                if (attached)
                {
                    attachedDomains.Add(domain);
                }
            }
        }

        // The full list read from the store is returned, whatever each ingress apply reported.
        return domains;
    }

    /// <summary>
    /// Null for a non-positive id or one the store does not return; otherwise the NS and TXT checks
    /// run in turn on the root name.
    /// </summary>
    public static async Task<DomainVerificationSummary> VerifyDomainDns(long domainId)
    {
        if (domainId > 0)
        {
            var domain = await GetDomainAsync(domainId);
            if (domain?.Id == domainId)
            {
                return new DomainVerificationSummary
                {
                    NsRecordMatches = await VerifyNsRecordsAsync(domain.RootDomainName),
                    DnsRecordMatches = await VerifyDnsRecordsAsync(domain.RootDomainName)
                };
            }
        }

        return null;
    }

    /// <summary>Each name server of the domain's zone, mapped to the NS record found for it (null: none).</summary>
    private static async Task<Dictionary<NsRecord, NsRecord>> VerifyNsRecordsAsync(string rootDomain)
    {
        using var cloudFlareClient = new CloudFlareClient(OeCore.Instance.CloudflareAccountName, OeCore.Instance.CloudflareGlobalApiKey);
        // Live NS answers are fetched first, then each server the zone declares is matched to them
        // by name, ignoring case; with no zone the dictionary is empty.
        var found = (await OeCore.Instance.DnsLookup.QueryAsync(rootDomain, QueryType.NS)).Answers.NsRecords().ToList();
        return ((await GetZoneAsync(cloudFlareClient, rootDomain))?.NameServers ?? []).Select(DnsString.Parse).ToDictionary(
            ns => new NsRecord(new ResourceRecordInfo(rootDomain, ResourceRecordType.NS, QueryClass.IN, 0, 0), ns),
            ns => found.FirstOrDefault(f => f.NSDName.Value.Equals(ns.Value, StringComparison.OrdinalIgnoreCase)));
    }

    /// <summary>Each TXT record of the domain's zone, mapped to the record with its text found at its name (null: none).</summary>
    private static async Task<Dictionary<DnsResourceRecord, DnsResourceRecord>> VerifyDnsRecordsAsync(string rootDomain)
    {
        using var cloudFlareClient = new CloudFlareClient(OeCore.Instance.CloudflareAccountName, OeCore.Instance.CloudflareGlobalApiKey);
        var dnsRecordMatches = new Dictionary<DnsResourceRecord, DnsResourceRecord>();
        var zone = await GetZoneAsync(cloudFlareClient, rootDomain);
        // No zone yields an empty dictionary; otherwise each TXT record Cloudflare lists is
        // queried live, one lookup per record.
        foreach (var record in zone == null ? [] : (await cloudFlareClient.Zones.DnsRecords.GetAsync(zone.Id, new DnsRecordFilter { Type = DnsRecordType.Txt })).Result)
            dnsRecordMatches[new TxtRecord(new ResourceRecordInfo(record.Name, ResourceRecordType.TXT, QueryClass.IN, record.Ttl ?? 0, 0), [record.Content], [record.Content])] =
                (await OeCore.Instance.DnsLookup.QueryAsync(record.Name, QueryType.TXT)).Answers.TxtRecords().FirstOrDefault(t => string.Concat(t.Text) == record.Content);
        return dnsRecordMatches;
    }

    /// <summary>
    /// Names are compared ignoring case; a missing result gives null.
    /// </summary>
    private static async Task<Zone> GetZoneAsync(CloudFlareClient cloudFlareClient, string rootDomain) =>
        (await cloudFlareClient.Zones.GetAsync(new ZoneFilter { Name = rootDomain }))?.Result?.FirstOrDefault(z => z.Name.Equals(rootDomain, StringComparison.OrdinalIgnoreCase));
}
