/*
 * A quote for a customer holds the customer's name, email and phone, the currency and base
 * currency with display text, code and conversion rate, and the address, payment and shipping
 * choices. It carries item and shipping subtotals, each split into an amount excluding tax and the
 * tax, and its items.
 */
namespace TorroZo.Common.Sales;

public class Quote : BaseEntity
{
    public long AccountId { get; set; }
    public long CustomerId { get; set; }
    public long SalesChannelId { get; set; }
    public long CurrencyId { get; set; }
    public long BaseCurrencyId { get; set; }
    public string BaseCurrencyDisplay { get; set; }
    public string CurrencyDisplay { get; set; }
    public string CurrencyThreeLetterCode { get; set; }
    public decimal CurrencyRateToBaseCurrency { get; set; }
    public long BillingAddressId { get; set; }
    public long ShippingAddressId { get; set; }
    public long PaymentMethodId { get; set; }
    public long ShippingMethodId { get; set; }
    public long PaymentSolutionId { get; set; }
    public long CreatedByOperatorUserId { get; set; }
    public string CustomerName { get; set; }
    public string CustomerEmail { get; set; }
    public string CustomerPhoneNumber { get; set; }
    public decimal ItemsSubtotalExclTax { get; set; }
    public decimal ItemsSubtotalTax { get; set; }
    public decimal ShippingCostExclTax { get; set; }
    public decimal ShippingCostTax { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    /// <summary>
    /// Starts as an empty collection, so items can be added without a null check.
    /// </summary>
    public QuoteItemCollection QuoteItems { get; set; } = new();
}
