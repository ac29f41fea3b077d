namespace TorroZo.Common.Payments;

public class PaymentTransaction : BaseEntity
{
    public string AccountName { get; set; }
    public PaymentStatus PaymentStatus { get; set; }
    public string CurrencyThreeLetterCode { get; set; }
    public decimal Amount { get; set; }
}
