/*
 * Checkout data holds everything a checkout gathers in one place. It covers the buyer and their
 * contact, billing and shipping addresses with their country ids and a postcode, and the currency,
 * payment method, payment solution and shipping method. It also carries the items. The class is
 * generic over the item type and its collection type, with the collection constrained to
 * BaseEntityCollection<TItem>, so callers choose what kind of line item a checkout carries.
 */
namespace TorroZo.Common.Sales;

/// <summary>What a checkout collects: who buys, where to, how to pay and ship, and the items.</summary>
public class CheckoutData<TItem, TCollection> where TCollection : BaseEntityCollection<TItem>
{
    public long AccountId { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
    public long CurrencyId { get; set; }
    public long CustomerId { get; set; }
    public long CustomerContactId { get; set; }
    public long CustomerUserId { get; set; }
    public string BusinessName { get; set; }
    public string PrimaryEmail { get; set; }
    public string ContactPhoneNumber { get; set; }
    public long BillingAddressId { get; set; }
    public long BillingAddressCountryId { get; set; }
    public long ShippingAddressId { get; set; }
    public long ShippingAddressCountryId { get; set; }
    public string ShippingAddressPostcode { get; set; }
    public long PaymentMethodId { get; set; }
    public long PaymentSolutionId { get; set; }
    public long ShippingMethodId { get; set; }
    /// <summary>
    /// Unlike the collections on Quote, this starts null and must be assigned.
    /// </summary>
    public TCollection Items { get; set; }
}
