/*
 * PayPal web API settings: production flag, client id and secret.
 */
namespace TorroZo.Common.Payments.Paypal;

public class PaypalWebApiConfigData
{
    public bool IsProduction { get; set; }
    public string ClientId { get; set; }
    public string Secret { get; set; }
}
