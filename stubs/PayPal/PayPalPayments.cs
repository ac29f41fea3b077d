// Replacement of PayPal.v1.Payments (PayPal's v1 SDK payment model and requests): only the members
// src/ uses.
using BraintreeHttp;

namespace PayPal.v1.Payments;

public class Payment
{
    public string Id { get; set; }
    public string Intent { get; set; }
    public string State { get; set; }
    public Payer Payer { get; set; }
    public List<Transaction> Transactions { get; set; }
    public RedirectUrls RedirectUrls { get; set; }
    public List<LinkDescriptionObject> Links { get; set; }
}

public class Transaction
{
    public Amount Amount { get; set; }
    public ItemList ItemList { get; set; }
    public string Custom { get; set; }
}

public class Amount
{
    public string Currency { get; set; }
    public string Total { get; set; }
    public AmountDetails Details { get; set; }
}

public class AmountDetails
{
    public string Subtotal { get; set; }
    public string Tax { get; set; }
    public string Shipping { get; set; }
    public string ShippingDiscount { get; set; }
    public string HandlingFee { get; set; }
}

public class Payer
{
    public string PaymentMethod { get; set; }
}

public class RedirectUrls
{
    public string CancelUrl { get; set; }
    public string ReturnUrl { get; set; }
}

public class LinkDescriptionObject
{
    public string Href { get; set; }
    public string Rel { get; set; }
    public string Method { get; set; }
}

public class ItemList
{
    public List<Item> Items { get; set; }
    public ShippingAddress ShippingAddress { get; set; }
    public string ShippingMethod { get; set; }
    public string ShippingPhoneNumber { get; set; }
}

public class Item
{
    public string Name { get; set; }
    public string Sku { get; set; }
    public string Price { get; set; }
    public string Currency { get; set; }
    public string Quantity { get; set; }
    public string Tax { get; set; }
}

public class ShippingAddress
{
    public string RecipientName { get; set; }
    public string Line1 { get; set; }
    public string Line2 { get; set; }
    public string City { get; set; }
    public string State { get; set; }
    public string PostalCode { get; set; }
    public string CountryCode { get; set; }
    public string Phone { get; set; }
}

public class PaymentExecution
{
    public string PayerId { get; set; }
}

public class PaymentCreateRequest : HttpRequest
{
    /// <summary>
    /// Only the body is kept; this request carries no path, method or headers. PayPalStandIn picks
    /// the action from the request's type.
    /// </summary>
    public PaymentCreateRequest RequestBody(Payment payment)
    {
        Body = payment;
        return this;
    }
}

public class PaymentExecuteRequest(string paymentId) : HttpRequest
{
    public string PaymentId { get; } = paymentId;

    public PaymentExecuteRequest RequestBody(PaymentExecution execution)
    {
        Body = execution;
        return this;
    }
}
