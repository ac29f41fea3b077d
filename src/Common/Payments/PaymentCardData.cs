/*
 * A payer's address as six separate strings; it holds no card number or other card detail.
 */
namespace TorroZo.Common.Payments;

public class PaymentCardData
{
    public string AddressLine1 { get; set; }
    public string AddressLine2 { get; set; }
    public string AddressTownCity { get; set; }
    public string AddressStateProvince { get; set; }
    public string AddressZipPostcode { get; set; }
    public string AddressCountry { get; set; }
}
