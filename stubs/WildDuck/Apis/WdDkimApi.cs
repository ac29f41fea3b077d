// Replacement of the maker's TorroZo.Restme.WildDuck client: DKIM keys kept in memory; the DNS TXT
// value carries the public key taken from the private key given.
using System.Security.Cryptography;
using TorroZo.Restme.WildDuck.Models.Dkim.TransferObjects;

namespace TorroZo.Restme.WildDuck.Apis;

public static class WdDkimApi
{
    public static Task<string> GetDkimIdByDomainAsync(WildDuckApi api, string domain)
    {
        lock (api) return Task.FromResult(api.DkimKeys.FirstOrDefault(k => k.Domain == domain?.ToLowerInvariant())?.Id);
    }

    public static Task<DkimInfoResult> CreateDkimAsync(WildDuckApi api, CreateDkimRequest request)
    {
        using var rsa = RSA.Create();
        rsa.ImportFromPem(request.PrivateKey);
        var publicKey = Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo());
        var domain = request.Domain.ToLowerInvariant();
        lock (api)
        {
            api.DkimKeys.RemoveAll(k => k.Domain == domain && k.Selector == request.Selector);
            var key = new DkimInfoResult
            {
                Id = WildDuckApi.NewId(), Domain = domain, Selector = request.Selector, PublicKey = publicKey,
                DnsTxt = new DkimDnsTxt { Name = $"{request.Selector}._domainkey.{domain}", Value = $"v=DKIM1;t=s;p={publicKey}" }
            };
            api.DkimKeys.Add(key);
            return Task.FromResult(key);
        }
    }

    public static Task<DkimInfoResult> GetDkimKeyAsync(WildDuckApi api, string id)
    {
        lock (api) return Task.FromResult(api.DkimKeys.FirstOrDefault(k => k.Id == id));
    }
}
