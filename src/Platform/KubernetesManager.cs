using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using k8s;
using k8s.Models;
using Microsoft.Extensions.Logging;
using TorroZo.Core.Settings;
using static TorroZo.Core.Settings.SystemSettingManager;

namespace TorroZo.Core.Platform;

/// <summary>
/// Holds one cluster client for the whole process, built lazily from a configuration stored as a
/// system setting.
/// </summary>
public class KubernetesManager
{
    private static Kubernetes _k8sClient = null;

    /// <summary>
    /// The null check and assignment are not synchronized, so concurrent first calls may each build
    /// a client and the last assignment wins.
    /// </summary>
    public static async Task<Kubernetes> GetK8SAsync()
    {
        if (_k8sClient != null) return _k8sClient;
        _k8sClient = new Kubernetes(await KubernetesClientConfiguration.BuildConfigFromConfigFileAsync(
            ((await GetSettingAsync(OeCore.SettingNames.Kubernetes.KubernetesConfig))?.Value).GenerateStreamFromString()));

        return _k8sClient;
    }

    public static async Task<X509Certificate2> GetCertificateAsync(string secretName
                                                                  , string kubernetesNamespace = "default"
                                                                  , string certField = "tls.crt"
                                                                  , string certKeyField = "tls.key")
    {
        // Null or empty arguments fall back to the same defaults as the optional parameters, so
        // explicit nulls behave like omitted arguments.
        if (kubernetesNamespace.IsNullOrEmpty()) kubernetesNamespace = "default";
        if (certField.IsNullOrEmpty()) certField = "tls.crt";
        if (certKeyField.IsNullOrEmpty()) certKeyField = "tls.key";

        var k8sClient = await GetK8SAsync();
        var secret = await k8sClient.ReadNamespacedSecretAsync(name: secretName
                                                              , namespaceParameter: kubernetesNamespace
                                                              , pretty: true);
        byte[] publicKey = null;
        byte[] privateKey = null;
        System.Security.Cryptography.RSA rsa = null;
        // Secret data values are already raw bytes, so the certificate bytes go to
        // X509Certificate2 without further decoding.
        if (secret != null)
        {
            if (secret.Data?.ContainsKey(certField) == true)
                publicKey = secret.Data[certField];
        }

        if (secret != null)
        {
            if (secret.Data?.ContainsKey(certKeyField) == true)
                privateKey = secret.Data[certKeyField];
        }

        // Without certificate bytes the method returns null rather than throwing; a missing key
        // only yields a certificate without a private key.
        if (publicKey == null || publicKey?.Length == 0) return null;
        var certificate = new X509Certificate2(publicKey);
        if (privateKey != null && privateKey?.Length > 0)
        {
            // Strips the PEM header and footer lines plus the non-word characters after them,
            // leaving the base64 body for decoding.
            var keyData = Convert.FromBase64String(new Regex("-----(BEGIN|END) (RSA|OPENSSH|ENCRYPTED) PRIVATE KEY-----[\\W]*")
                                                       .Replace(new MemoryStream(privateKey).GetStringFromStream(), ""));
            rsa = System.Security.Cryptography.RSA.Create();
            // ImportRSAPrivateKey reads only the PKCS#1 RSA key structure; other key formats throw
            // here.
            rsa.ImportRSAPrivateKey(keyData, out _);
            // CopyWithPrivateKey returns a new certificate, so the result must be reassigned for
            // the key to be attached.
            certificate = certificate.CopyWithPrivateKey(rsa);
        }

        return certificate;
    }

    public static async Task<bool> ApplySiteDomainIngressAsync(string rootDomain
                                                             , string kubernetesNamespace = "default")
    {
        if (kubernetesNamespace.IsNullOrEmpty()) kubernetesNamespace = "default";
        // The domain is lowercased because it is used both as the {{DOMAIN}} value in the template
        // and as the ingress resource name.
        if (rootDomain.IsNotNullOrEmpty())
        {
            rootDomain = rootDomain.ToLower();
            var resultList = KubernetesYaml.LoadAllFromString((await GetSettingAsync(OeCore.SettingNames.Kubernetes.OSites.SiteIngressTemplate))
                                                              ?.Value?.Replace("{{DOMAIN}}", rootDomain));
            // Only the first document of the template is used, and it must deserialize as an
            // ingress.
            var ingress = resultList[0] as V1Ingress;
            V1Ingress appliedIngress;
            try
            {
                // Replace is tried first; any exception, not just not-found, falls through to
                // create, and a failure there propagates.
                appliedIngress = await (await GetK8SAsync()).ReplaceNamespacedIngressAsync(ingress, rootDomain, kubernetesNamespace);
            }
            catch (Exception)
            {
                /*
                 *===========================================================
                 *probably ingress does not exists so create a new one
                 *===========================================================
                 */
                appliedIngress = await (await GetK8SAsync()).CreateNamespacedIngressAsync(ingress, kubernetesNamespace);
            }

            return appliedIngress != null;
        }

        return false;
    }
}
