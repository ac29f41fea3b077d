/*
 * Global Payments web API settings: production flag, merchant id, account id, secret.
 */
namespace TorroZo.Common.Payments;

public class GlobalPaymentsWebApiConfigData
{
    public bool IsProduction { get; set; }
    public string MerchantId { get; set; }
    public string AccountId { get; set; }
    public string Secret { get; set; }
}
