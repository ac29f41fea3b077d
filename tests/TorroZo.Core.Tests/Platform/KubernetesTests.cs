/*
 * Runs KubernetesManager against a cluster started by SiteStandIns.StartKubernetes. One test reads
 * a TLS certificate with its key from a secret, and the other applies a site ingress twice.
 * Resource names include TestHost.NewId so that repeated runs do not collide in the default
 * namespace.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using k8s;
using k8s.Models;
using TorroZo.Core.Platform;

namespace TorroZo.Core.Tests.Platform;

public class KubernetesTests
{
    [Fact]
    public async Task CertificateIsReadWithItsKeyFromATlsSecret()
    {
        SiteStandIns.StartKubernetes();
        using var rsa = RSA.Create(2048);
        // A self-signed certificate valid for one day is enough, since only its thumbprint and key
        // are checked.
        using var cert = new CertificateRequest("CN=shop.example.com", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddDays(1));
        var name = $"tls-{TestHost.NewId()}";
        // The keys tls.crt and tls.key each hold PEM text as ASCII bytes, which is what
        // GetCertificateAsync reads back.
        await (await KubernetesManager.GetK8SAsync()).CreateNamespacedSecretAsync(new V1Secret
        {
            Metadata = new V1ObjectMeta { Name = name },
            Data = new Dictionary<string, byte[]>
            {
                ["tls.crt"] = Encoding.ASCII.GetBytes(cert.ExportCertificatePem()),
                ["tls.key"] = Encoding.ASCII.GetBytes(rsa.ExportRSAPrivateKeyPem())
            }
        }, "default");

        var read = await KubernetesManager.GetCertificateAsync(name);

        Assert.Equal(cert.Thumbprint, read.Thumbprint);
        // HasPrivateKey shows that the key from tls.key was joined to the certificate.
        Assert.True(read.HasPrivateKey);
    }

    [Fact]
    public async Task SiteDomainIngressIsCreatedThenReplaced()
    {
        SiteStandIns.StartKubernetes();
        // The mixed-case domain checks that the ingress name and host are lower-cased.
        var domain = $"Shop{TestHost.NewId()}.Example.com";

        var k8s = await KubernetesManager.GetK8SAsync();
        Assert.True(await KubernetesManager.ApplySiteDomainIngressAsync(domain));
        var created = await k8s.ReadNamespacedIngressAsync(domain.ToLower(), "default");
        Assert.True(await KubernetesManager.ApplySiteDomainIngressAsync(domain));
        var replaced = await k8s.ReadNamespacedIngressAsync(domain.ToLower(), "default");

        Assert.Equal(domain.ToLower(), replaced.Spec.Rules[0].Host);
        // A changed ResourceVersion shows that the second apply replaced the ingress rather than
        // leaving it as it was.
        Assert.NotEqual(created.Metadata.ResourceVersion, replaced.Metadata.ResourceVersion);
    }
}
