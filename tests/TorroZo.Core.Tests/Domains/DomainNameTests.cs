using ARSoft.Tools.Net.Dns;
using CloudFlare.Client;
using CloudFlare.Client.Api.Zones;
using CloudFlare.Client.Api.Zones.DnsRecord;
using CloudFlare.Client.Enumerators;
using k8s;
using TorroZo.Common.Domains;
using TorroZo.Core.Domains;
using TorroZo.Core.Messaging;
using TorroZo.Core.Platform;
using TorroZo.Restme.WildDuck.Apis;
using TorroZo.Stubs.Dns;
using DnsName = ARSoft.Tools.Net.DomainName;
using FoundTxt = DnsClient.Protocol.TxtRecord;

namespace TorroZo.Core.Tests.Domains;

public class DomainNameTests
{
    private static Task<DomainName> CreateAsync(long accountId, string name, long siteId = 0, bool dnsManaged = false, bool platform = false) =>
        DomainNameManager.CreateDomainAsync(new DomainName
            { AccountId = accountId, SiteId = siteId, RootDomainName = name, DnsManaged = dnsManaged, IsPlatformDomain = platform, Status = EntityStatus.Active });

    [Fact]
    public async Task DomainsAreCreatedUpdatedAndFoundByIdNameAndFilters()
    {
        var accountId = TestHost.NewId();
        Assert.Null(await DomainNameManager.CreateDomainAsync(new DomainName { RootDomainName = "x.example.com" }));
        var shop = await CreateAsync(accountId, $"shop{accountId}.example.com");
        var platform = await CreateAsync(accountId, $"p{accountId}.torrozo.site", platform: true);
        shop.DnsManaged = true;
        await DomainNameManager.UpdateDomainAsync(shop);

        Assert.Equal(shop.Id, (await DomainNameManager.GetDomainAsync(shop.RootDomainName.ToUpper())).Id);
        Assert.True((await DomainNameManager.GetDomainAsync(shop.Id)).DnsManaged);
        Assert.Equal(shop.Id, Assert.Single(await DomainNameManager.GetDomainsAsync(0, 0, accountId, dnsManaged: true)).Id);
        Assert.Equal(platform.Id, Assert.Single(await DomainNameManager.GetDomainsAsync(0, 10, accountId, domainMatchExpression: "*.torrozo.site")).Id);
        Assert.Contains(await DomainNameManager.GetPlatformDomainsAsync(), d => d.Id == platform.Id);
    }

    [Fact]
    public async Task DkimKeyIsStoredRegisteredOnTheMailServerAndPublishedInTheZone()
    {
        var name = $"mail{TestHost.NewId()}.example.com";
        await CreateAsync(TestHost.NewId(), name, dnsManaged: true);
        using var cloudflare = new CloudFlareClient(OeCore.Instance.CloudflareAccountName, OeCore.Instance.CloudflareGlobalApiKey);
        var zone = (await cloudflare.Zones.AddAsync(new NewZone { Name = name })).Result;

        var key = await DomainNameManager.GetDomainDkimPrivateKeyAsync(name.ToUpper(), true, true);
        Assert.Equal(key, await DomainNameManager.GetDomainDkimPrivateKeyAsync(name, true, true));

        var dkim = await WdDkimApi.GetDkimKeyAsync(MailAccountManager.WdApi, await WdDkimApi.GetDkimIdByDomainAsync(MailAccountManager.WdApi, name));
        var record = Assert.Single((await cloudflare.Zones.DnsRecords.GetAsync(zone.Id, new DnsRecordFilter { Type = DnsRecordType.Txt })).Result);
        Assert.Equal(($"torrozo._domainkey.{name}", dkim.DnsTxt.Value), (record.Name, record.Content));
        Assert.StartsWith("-----BEGIN RSA PRIVATE KEY-----", key);
    }

    [Fact]
    public async Task SiteDomainsAreAppliedToTheIngressAndTheirDnsIsVerifiedAgainstTheZone()
    {
        SiteStandIns.StartKubernetes();
        long accountId = TestHost.NewId(), siteId = TestHost.NewId();
        var a = await CreateAsync(accountId, $"a{siteId}.example.com", siteId);
        var b = await CreateAsync(accountId, $"b{siteId}.example.com", siteId);

        Assert.Equal(2, (await DomainNameManager.RefreshSiteAssociationsAsync(siteId)).Count);
        var ingress = await (await KubernetesManager.GetK8SAsync()).ReadNamespacedIngressAsync($"b{siteId}.example.com", "default");
        Assert.Equal($"b{siteId}.example.com", ingress.Spec.Rules[0].Host);

        using var cloudflare = new CloudFlareClient(OeCore.Instance.CloudflareAccountName, OeCore.Instance.CloudflareGlobalApiKey);
        var zone = (await cloudflare.Zones.AddAsync(new NewZone { Name = a.RootDomainName })).Result;
        foreach (var text in new[] { "v=spf1 -all", "site-verification=1" })
            await cloudflare.Zones.DnsRecords.AddAsync(zone.Id, new NewDnsRecord { Name = "@", Type = DnsRecordType.Txt, Content = text });
        var name = DnsName.Parse(a.RootDomainName);
        foreach (var record in new DnsRecordBase[] { new NsRecord(name, 60, DnsName.Parse(zone.NameServers[0])), new NsRecord(name, 60, DnsName.Parse("ns.elsewhere.example")),
                     new TxtRecord(name, 60, "v=spf1 -all"), new TxtRecord(name, 60, "site-verification=2") })
            DnsStandIn.Records.Add(record);

        var summary = await DomainNameManager.VerifyDomainDns(a.Id);
        Assert.Equal([(zone.NameServers[0] + ".", zone.NameServers[0] + "."), (zone.NameServers[1] + ".", null)],
            summary.NsRecordMatches.Select(m => (m.Key.NSDName.Value, m.Value?.NSDName.Value)));
        Assert.Equal([("v=spf1 -all", "v=spf1 -all"), ("site-verification=1", null)],
            summary.DnsRecordMatches.Select(m => (((FoundTxt)m.Key).Text.Single(), (m.Value as FoundTxt)?.Text.Single())));
        Assert.Empty((await DomainNameManager.VerifyDomainDns(b.Id)).NsRecordMatches);
        Assert.Null(await DomainNameManager.VerifyDomainDns(a.Id + 100_000_000));
    }
}
