namespace TorroZo.Common.Payments.Worldpay;

/// <summary>
/// Worldpay installation id with a live or test flag; no other credentials are held.
/// </summary>
public class WorldpayData
{
    public bool IsProduction { get; set; }
    public string InstallationId { get; set; }
}
