/*
 * Checks license, listing and entitlement requests before passing them to LicenseCommand, and ties
 * license grants to sales orders. A grant can first create a sales order through SalesOrderManager
 * with the given payment options, and the license is granted only when that order gets a positive
 * id. Revocation reads the entitlement first, so only a stored entitlement is revoked. Most
 * invalid input gives null, false or an empty collection without a store call; asking for both an
 * existing order item and a new order throws.
 */
using TorroZo;
using TorroZo.Common.Licensing;
using TorroZo.Common.Sales;
using TorroZo.Core.Sales;
using TorroZo.Data.Licensing;
using System;
using System.Threading.Tasks;

namespace TorroZo.Core.Licensing;

public static class LicenseManager
{
    public static Task<License> CreateLicenseAsync(License license)
    {
        // Only a new license (Id 0 or less) tied to a positive product id is created; anything
        // else yields null.
        return license?.AssociatedProductId > 0 && license.Id <= 0
            ? LicenseCommand.CreateLicenseAsync(license)
            : Task.FromResult<License>(null);
    }

    public static Task<LicenseCollection> GetLicensesAsync(int pageIndex, int pageSize, long customerId = 0,
        long ownerAccountId = 0, long associatedProductId = 0, long associatedProductVariantId = 0,
        string sysIdentifier = null, string licenseNameKeywords = null, EntityStatus? status = null)
    {
        // At least one of the four scoping ids must be positive; sysIdentifier, keywords or status
        // alone return an empty collection.
        return customerId > 0 || ownerAccountId > 0 || associatedProductId > 0 || associatedProductVariantId > 0
            ? LicenseCommand.GetLicensesAsync(pageIndex, pageSize, customerId, ownerAccountId,
                associatedProductId, associatedProductVariantId, sysIdentifier, licenseNameKeywords, status)
            : Task.FromResult(new LicenseCollection());
    }

    public static Task<License> GetLicenseAsync(long licenseId)
    {
        return licenseId <= 0
            ? Task.FromResult<License>(null)
            : LicenseCommand.GetLicenseAsync(licenseId);
    }

    public static Task<License> UpdateLicenseAsync(License license)
    {
        // An update needs an existing Id, a product and a non-empty Name.
        return license is {Id: > 0, AssociatedProductId: > 0} && license.Name.IsNotNullOrEmpty()
            ? LicenseCommand.UpdateLicenseAsync(license)
            : Task.FromResult<License>(null);
    }

    /// <summary>
    /// orderItemId links the grant to an existing order item; createOrder instead asks for a new
    /// order, and the payment flags and createdBySiteId are used only when that new order is
    /// created.
    /// </summary>
    public static async Task<LicenseEntitlement> GrantNewLicenseAsync(long licenseId, long customerId,
        long orderItemId = 0,
        DateTime licenseTrialEndDateTimeUtc = default,
        SalesOrder createOrder = null, bool attemptPaymentAuthorise = true, bool attemptPaymentCharge = true,
        bool voidOrderWhenPaymentFailure = true, long createdBySiteId = 0)
    {
        // Non-positive license or customer ids return null before any order or grant work.
        if (licenseId <= 0 || customerId <= 0)
            return null;
        // you cannot have both order and orderItemId 
        if (orderItemId > 0 && createOrder != null)
            throw new TorroZoException(
                "Cannot create order for the license when assocaited with an existing order.");

        // Starts as true, so a grant without createOrder, or with an order whose Id is already
        // positive, goes straight to LicenseCommand.
        var orderCreated = true;
        // create a new order if createOrder is not null
        if (createOrder != null && createOrder.Id <= 0)
        {
            // load license
            var license = await GetLicenseAsync(licenseId);
            // create the order
            var response = (await SalesOrderManager.CreateSalesOrderAsync(createOrder,
                attemptPaymentAuthorise:
                attemptPaymentAuthorise,
                attemptPaymentCharge:
                attemptPaymentCharge,
                voidOrderOnPaymentFailure:
                voidOrderWhenPaymentFailure,
                createdBySiteId:
                createdBySiteId));
            // A null response or a non-positive OrderId marks the order as failed, and the method
            // then returns null without granting.
            orderCreated = response?.OrderId >0;
        }

        // based on if order was created successfully or not, grant license
        return orderCreated
            ? await LicenseCommand.GrantNewLicenseAsync(licenseId, customerId, orderItemId, licenseTrialEndDateTimeUtc)
            : null;
    }

    public static async Task<bool> RevokeLicenseAsync(long entitlementId, bool immediateRevocation = false,
        bool refundRemainingPeriod = false)
    {
        if (entitlementId <= 0)
            return false;
        // The entitlement is read first, so revocation proceeds only when the stored record's Id
        // matches the requested one.
        var original = await LicenseCommand.GetLicenseEntitlementAsync(entitlementId);
        if (original?.Id == entitlementId)
        {
            // Check if we need to do a refunding process
            var revokationSuccessful =
                await LicenseCommand.RevokeLicenseAsync(entitlementId, immediateRevocation);
            if (revokationSuccessful && refundRemainingPeriod && original.AssociatedOrderItemId > 0)
            {
                var periodConsumed = (original.NextRenewalOnUtc - DateTime.UtcNow).Milliseconds;
                var coveredPeriod = (original.NextRenewalOnUtc - original.LastRenewedOnUtc).Milliseconds;
                var originalOrderItem =
                    await SalesOrderManager.GetSalesOrderItemAsync(original.AssociatedOrderItemId);
                // check if the order item matches the licensed product before refunding
                if (coveredPeriod > 0 && originalOrderItem?.Id == original.AssociatedOrderItemId &&
                    originalOrderItem.ProductId == original.AssociatedProductId &&
                    originalOrderItem.ProductVariantId == original.AssociatedProductVariantId)
                {
                    var consumedPeriodFactorForRefund =
                        periodConsumed / coveredPeriod;
                    var priceAmount = originalOrderItem.UnitPriceTax;
                    throw new NotImplementedException("Refund Remaining Period has not been implemented yet");
                }
            }

            // Returns whether LicenseCommand reported the revocation as successful.
            return revokationSuccessful;
        }

        // An entitlement that cannot be found, or whose Id differs, gives false without revoking.
        return false;
    }

    public static Task<LicenseEntitlementCollection> GetEntitledLicensesAsync(int pageIndex, int pageSize,
        long ownerAccountId, long customerId = 0, long productId = 0, long productVariantId = 0,
        string licenseSysIdentifier = null,
        long orderId = 0, DateTime licenseCreatedOnUtcFrom = default, DateTime licenseCreatedOnUtcTo = default,
        DateTime licenseTrialEndedOnUtcFrom = default, DateTime licenseTrialEndedOnUtcTo = default,
        DateTime licenseActivatedOnUtcFrom = default, DateTime licenseActivatedOnUtcTo = default,
        DateTime licenseNextRenewalOnUtcFrom = default, DateTime licenseNextRenewalOnUtcTo = default,
        DateTime licenseLastRenewedOnUtcFrom = default, DateTime licenseLastRenewedOnUtcTo = default,
        EntityStatus? status = default)
    {
        // Only ownerAccountId is required; the other filters, including default DateTime bounds,
        // are passed on unchanged for LicenseCommand to interpret.
        return ownerAccountId > 0
            ? LicenseCommand.GetEntitledLicensesAsync(pageIndex, pageSize, ownerAccountId, customerId,
                productId, productVariantId, licenseSysIdentifier, orderId,
                licenseCreatedOnUtcFrom, licenseCreatedOnUtcTo,
                licenseTrialEndedOnUtcFrom, licenseTrialEndedOnUtcTo,
                licenseActivatedOnUtcFrom, licenseActivatedOnUtcTo,
                licenseNextRenewalOnUtcFrom, licenseNextRenewalOnUtcTo,
                licenseLastRenewedOnUtcFrom, licenseLastRenewedOnUtcTo
                , status)
            : Task.FromResult(new LicenseEntitlementCollection());
    }
}
