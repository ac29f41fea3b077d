/*
 * A customer's entitlement to a licence, tied to an order, order item and product or variant, with
 * UTC times of creation, trial end, activation, renewals and revocation. The times are
 * non-nullable, so an unset one holds DateTime.MinValue.
 */
namespace TorroZo.Common.Licensing;

public class LicenseEntitlement : BaseEntity
{
    public long LicenseId { get; set; }
    public string LicenseSysIdentifier { get; set; }
    public long OwnerAccountId { get; set; }
    public long CustomerId { get; set; }
    public long AssociatedOrderId { get; set; }
    public long AssociatedOrderItemId { get; set; }
    public long AssociatedProductId { get; set; }
    public long AssociatedProductVariantId { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime TrialEndedOnUtc { get; set; }
    public DateTime ActivatedOnUtc { get; set; }
    public DateTime LastRenewedOnUtc { get; set; }
    public DateTime NextRenewalOnUtc { get; set; }
    public DateTime RevokedOnUtc { get; set; }
}
