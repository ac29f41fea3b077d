/*
 * An order with its customer, channel, currency, payment, addresses, status and money totals, and
 * with names, contact details and document paths held next to the ids. Each charge or discount is
 * kept as an amount excluding tax plus its tax part: items subtotal, item-level and order-level
 * discounts, shipping, shipping discount and payment charges. The lines of the order sit in
 * OrderItems, which starts as an empty collection.
 */
namespace TorroZo.Common.Sales;

public class SalesOrder : BaseEntity
{
    public long AccountId { get; set; }
    public long CustomerId { get; set; }
    public long CustomerContactId { get; set; }
    public long ShippingMethodId { get; set; }
    public decimal OrderTotalExclTax { get; set; }
    public decimal OrderTotalTax { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public string CustomerEmail { get; set; }
    public string CustomerPhoneNumber { get; set; }
    public string CustomerContactMobileNumber { get; set; }
    public long SalesChannelId { get; set; }
    public long CurrencyId { get; set; }
    public string CurrencyThreeLetterCode { get; set; }
    public long BaseCurrencyId { get; set; }
    /// <summary>
    /// The rate from the order's currency (CurrencyId) to BaseCurrencyId, stored with the order.
    /// </summary>
    public decimal CurrencyRateToBaseCurrency { get; set; }
    public long PaymentMethodId { get; set; }
    public long PaymentSolutionId { get; set; }
    public Payments.PaymentSolutionType PaymentSolutionType { get; set; }
    public long BillingAddressId { get; set; }
    public long ShippingAddressId { get; set; }
    public string ShippingMethodName { get; set; }
    public decimal ItemsSubtotalExclTax { get; set; }
    public decimal ItemsSubtotalTax { get; set; }
    public decimal ItemLevelDiscountExclTax { get; set; }
    public decimal ItemLevelDiscountTax { get; set; }
    public decimal OrderLevelDiscountExclTax { get; set; }
    public decimal OrderLevelDiscountTax { get; set; }
    public decimal ShippingCostExclTax { get; set; }
    public decimal ShippingCostTax { get; set; }
    public decimal ShippingCostDiscountExclTax { get; set; }
    public decimal ShippingCostDiscountTax { get; set; }
    public decimal PaymentAdditionalChargesExclTax { get; set; }
    public decimal PaymentAdditionalChargesTax { get; set; }
    /// <summary>
    /// A stored value; nothing in this class works it out from the ExclTax and Tax parts above.
    /// </summary>
    public decimal OrderTotal { get; set; }
    public string AccountName { get; set; }
    public string CustomerName { get; set; }
    public string CustomerContactFirstName { get; set; }
    public string CustomerContactLastName { get; set; }
    public string CustomerContactEmail { get; set; }
    public string CustomerContactUserEmail { get; set; }
    public string CurrencyDisplay { get; set; }
    public SalesOrderItemCollection OrderItems { get; set; } = new();
    public OrderStatus OrderStatus { get; set; }
    public long AssociatedSiteId { get; set; }
    public long OrderStockLocationId { get; set; }
    public long CreatedByOperatorUserId { get; set; }
    /// <summary>
    /// Null when the order has no payment transaction id linked to it.
    /// </summary>
    public long? LatestPaymentTransactionId { get; set; }
    /// <summary>
    /// Optional full forms of the addresses that ShippingAddressId and BillingAddressId point to.
    /// </summary>
    public Addresses.Address ShippingAddress { get; set; }
    public Addresses.Address BillingAddress { get; set; }
    public string CustomerVatNumber { get; set; }
    public string ShippingAddressCountry { get; set; }
    public string ShippingAddressPostcode { get; set; }
    public string DocOrderPdfPath { get; set; }
    public string DocPackingSlipPdfPath { get; set; }
    public string DocInvoicePdfPath { get; set; }
    /// <summary>
    /// Starts null, unlike OrderItems, so code that reads it must check for null first.
    /// </summary>
    public List<string> AppliedCouponCodes { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
}
