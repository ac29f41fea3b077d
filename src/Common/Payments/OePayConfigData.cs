namespace TorroZo.Common.Payments;

/// <summary>Stripe Connect settings of an account: the owners' emails and the terms-of-service acceptance.</summary>
public class OePayConfigData
{
    public string[] Owners { get; set; }
    public string TosAgreedWithIp { get; set; }
    public string TosAgreedWithUserAgent { get; set; }
    public DateTime TosAgreedDateTime { get; set; }
}
