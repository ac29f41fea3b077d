/*
 * Manages licences and the entitlements that grant a customer a licence. Listing licences can be
 * narrowed to one customer by first collecting the licence ids from that customer's entitlements.
 * Granting copies the licence's identifiers and product onto a new entitlement, links the order
 * through the order item, and sets the activation and renewal dates. Revoking sets a revocation
 * date on an active entitlement and makes it InActive only when that date is now. Entitlement
 * listing applies inclusive date ranges that may be open, one for each of five dates.
 */
using TorroZo.Common.Licensing;
using TorroZo.Common.Sales;

namespace TorroZo.Data.Licensing;

public static class LicenseCommand
{
    public static Task<License> CreateLicenseAsync(License license)
    {
        // The creation time is set here and overwrites any value from the caller.
        license.CreatedOnUtc = DateTime.UtcNow;
        return EntityStore.InsertAsync(license);
    }

    public static Task<License> UpdateLicenseAsync(License license) => EntityStore.UpdateAsync(license);

    public static Task<License> GetLicenseAsync(long licenseId) => EntityStore.GetAsync<License>(licenseId);

    public static Task<LicenseEntitlement> GetLicenseEntitlementAsync(long entitlementId) =>
        EntityStore.GetAsync<LicenseEntitlement>(entitlementId);

    /// <summary>Licences matching every filter given (0 or null means any); customerId keeps those the customer is entitled to.</summary>
    public static async Task<LicenseCollection> GetLicensesAsync(int pageIndex, int pageSize, long customerId, long ownerAccountId,
        long associatedProductId, long associatedProductVariantId, string sysIdentifier, string licenseNameKeywords, EntityStatus? status)
    {
        // A null set means no customer filter. A customer with no entitlements gives an empty set,
        // so no licence matches.
        var entitled = customerId > 0
            ? (await EntityStore.ListAsync<LicenseEntitlement>(e => e.CustomerId == customerId)).Select(e => e.LicenseId).ToHashSet()
            : null;
        return (await EntityStore.ListAsync<License>(l => (entitled == null || entitled.Contains(l.Id))
                && (ownerAccountId <= 0 || l.OwnerAccountId == ownerAccountId)
                && (associatedProductId <= 0 || l.AssociatedProductId == associatedProductId)
                && (associatedProductVariantId <= 0 || l.AssociatedProductVariantId == associatedProductVariantId)
                && (sysIdentifier.IsNullOrEmpty() || l.SysIdentifier == sysIdentifier)
                && l.Name.MatchesKeywords(licenseNameKeywords) && (status == null || l.Status == status)))
            .Page<License, LicenseCollection>(pageIndex, pageSize);
    }

    /// <summary>
    /// Entitles the customer to the licence's product from now, or from the end of the trial when one
    /// is given; the next renewal falls one renewal period later (none when the period is 0).
    /// </summary>
    public static async Task<LicenseEntitlement> GrantNewLicenseAsync(long licenseId, long customerId, long orderItemId,
        DateTime trialEndUtc)
    {
        var license = await GetLicenseAsync(licenseId);
        if (license == null) return null;
        var now = DateTime.UtcNow;
        // Activation is the later of trial end and now, so a past or default trial end gives now.
        // For example, a trial ending in 14 days with a 30-day period activates then and renews 44
        // days from now.
        var activated = trialEndUtc > now ? trialEndUtc : now;
        return await EntityStore.InsertAsync(new LicenseEntitlement
        {
            LicenseId = license.Id, LicenseSysIdentifier = license.SysIdentifier, OwnerAccountId = license.OwnerAccountId,
            CustomerId = customerId, AssociatedOrderItemId = orderItemId,
            AssociatedOrderId = (await EntityStore.GetAsync<SalesOrderItem>(orderItemId))?.SalesOrderId ?? 0,
            AssociatedProductId = license.AssociatedProductId, AssociatedProductVariantId = license.AssociatedProductVariantId,
            Status = EntityStatus.Active, CreatedOnUtc = now, TrialEndedOnUtc = trialEndUtc, ActivatedOnUtc = activated,
            LastRenewedOnUtc = activated,
            NextRenewalOnUtc = license.RenewalPeriodDays > 0 ? activated.AddDays(license.RenewalPeriodDays) : default
        });
    }

    /// <summary>Revokes now, or at the next renewal (now when there is none); an entitlement ends InActive when revoked now.</summary>
    public static async Task<bool> RevokeLicenseAsync(long entitlementId, bool immediateRevocation)
    {
        var entitlement = await GetLicenseEntitlementAsync(entitlementId);
        // Only Active entitlements are revoked; a missing or non-active one returns false and
        // nothing is written.
        if (entitlement == null || entitlement.Status != EntityStatus.Active) return false;
        var now = DateTime.UtcNow;
        // Revocation waits only when it is not immediate and the next renewal lies ahead. A
        // default NextRenewalOnUtc is never later than now, so it gives now.
        entitlement.RevokedOnUtc = !immediateRevocation && entitlement.NextRenewalOnUtc > now ? entitlement.NextRenewalOnUtc : now;
        // This holds exactly when the line above chose now. A deferred revocation leaves the
        // status Active with a future RevokedOnUtc.
        if (entitlement.RevokedOnUtc == now) entitlement.Status = EntityStatus.InActive;
        return await EntityStore.UpdateAsync(entitlement) != null;
    }

    /// <summary>The owner account's entitlements matching every filter given; 0, null and default(DateTime) mean any.</summary>
    public static async Task<LicenseEntitlementCollection> GetEntitledLicensesAsync(int pageIndex, int pageSize, long ownerAccountId,
        long customerId, long productId, long productVariantId, string licenseSysIdentifier, long orderId,
        DateTime createdFrom, DateTime createdTo, DateTime trialEndedFrom, DateTime trialEndedTo,
        DateTime activatedFrom, DateTime activatedTo, DateTime nextRenewalFrom, DateTime nextRenewalTo,
        DateTime lastRenewedFrom, DateTime lastRenewedTo, EntityStatus? status)
    {
        // A default bound is open and both bounds are inclusive. For example, a set from with a
        // default to matches every value from that time on.
        static bool In(DateTime value, DateTime from, DateTime to) =>
            (from == default || value >= from) && (to == default || value <= to);
        // ownerAccountId always applies; every other filter can be switched off.
        return (await EntityStore.ListAsync<LicenseEntitlement>(e => e.OwnerAccountId == ownerAccountId
                && (customerId <= 0 || e.CustomerId == customerId) && (productId <= 0 || e.AssociatedProductId == productId)
                && (productVariantId <= 0 || e.AssociatedProductVariantId == productVariantId)
                && (licenseSysIdentifier.IsNullOrEmpty() || e.LicenseSysIdentifier == licenseSysIdentifier)
                && (orderId <= 0 || e.AssociatedOrderId == orderId) && In(e.CreatedOnUtc, createdFrom, createdTo)
                && In(e.TrialEndedOnUtc, trialEndedFrom, trialEndedTo) && In(e.ActivatedOnUtc, activatedFrom, activatedTo)
                && In(e.NextRenewalOnUtc, nextRenewalFrom, nextRenewalTo) && In(e.LastRenewedOnUtc, lastRenewedFrom, lastRenewedTo)
                && (status == null || e.Status == status)))
            .Page<LicenseEntitlement, LicenseEntitlementCollection>(pageIndex, pageSize);
    }
}
