/*
 * Braintree settings: a production flag, a live merchant id with public and private keys, and a
 * test merchant id with a test public key.
 */
namespace TorroZo.Common.Payments.Braintree;

public class BraintreeConfigData
{
    public bool IsProduction { get; set; }
    public string MerchantId { get; set; }
    public string PublicKey { get; set; }
    public string PrivateKey { get; set; }
    public string TestMerchantId { get; set; }
    public string TestPublicKey { get; set; }
}
