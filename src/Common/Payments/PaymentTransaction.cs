/*
 * A transaction records one payment or refund against a sales order. It holds the amount, the
 * currency with its code and its rate to the base currency, the method and solution used, the
 * payer's contact details, the status, and the gateway's raw result kept as JSON text. Status and
 * type default to None and Unknown when unset.
 */
namespace TorroZo.Common.Payments;

public class PaymentTransaction : BaseEntity
{
    public long AccountId { get; set; }
    public string AccountName { get; set; }
    public long CustomerId { get; set; }
    public long SalesOrderId { get; set; }
    public long PaymentMethodId { get; set; }
    public long PaymentSolutionId { get; set; }
    /// <summary>
    /// PaypalWebApi has the same value as PayPal, so a transaction saved as either reads back as
    /// PayPal.
    /// </summary>
    public PaymentSolutionType PaymentSolutionType { get; set; }
    public long CurrencyId { get; set; }
    public string CurrencyThreeLetterCode { get; set; }
    public long BaseCurrencyId { get; set; }
    public decimal CurrencyRateToBaseCurrency { get; set; }
    public decimal Amount { get; set; }
    public PaymentStatus PaymentStatus { get; set; }
    public PaymentType PaymentType { get; set; }
    public long BillingAddressId { get; set; }
    public long ShippingAddressId { get; set; }
    public string PayerEmail { get; set; }
    public string PayerContactNumber { get; set; }
    public string JsonTransactionResult { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
}
