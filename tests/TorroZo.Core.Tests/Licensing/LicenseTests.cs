using TorroZo.Common.Licensing;
using TorroZo.Common.Payments;
using TorroZo.Core.Licensing;
using TorroZo.Core.Tests.Sales;

namespace TorroZo.Core.Tests.Licensing;

public class LicenseTests
{
    [Fact]
    public async Task LicencesAreGrantedWithAndWithoutAnOrderListedAndRevoked()
    {
        var order = await SalesOrderTests.NewOrderAsync(PaymentSolutionType.Cash, customer: "Dee");
        var customer = order.CustomerId;
        var license = await LicenseManager.CreateLicenseAsync(new License { OwnerAccountId = order.AccountId, AssociatedProductId = 7,
            Name = "Pro", SysIdentifier = "pro", RenewalPeriodDays = 30, Status = EntityStatus.Active });
        // Passing the already created license back to CreateLicenseAsync yields null, so a second
        // create of the same license is refused.
        Assert.Null(await LicenseManager.CreateLicenseAsync(license));
        license.Name = "Pro plan";
        await LicenseManager.UpdateLicenseAsync(license);
        Assert.Equal("Pro plan", (await LicenseManager.GetLicenseAsync(license.Id)).Name);
        Assert.Equal(license.Id, Assert.Single(await LicenseManager.GetLicensesAsync(0, 0, ownerAccountId: order.AccountId, licenseNameKeywords: "plan")).Id);
        // With neither an owner account nor a customer filter, the listing is expected to return
        // nothing.
        Assert.Empty(await LicenseManager.GetLicensesAsync(0, 0));

        var plain = await LicenseManager.GrantNewLicenseAsync(license.Id, customer);
        var ordered = await LicenseManager.GrantNewLicenseAsync(license.Id, customer, createOrder: order);
        Assert.True(order.Id > 0);
        Assert.Equal(7, ordered.AssociatedProductId);
        // The next renewal is the activation time plus RenewalPeriodDays, so 30 days after
        // activation here.
        Assert.Equal(ordered.ActivatedOnUtc.AddDays(30), ordered.NextRenewalOnUtc);
        Assert.Equal(license.Id, Assert.Single(await LicenseManager.GetLicensesAsync(0, 0, customerId: customer)).Id);

        Assert.True(await LicenseManager.RevokeLicenseAsync(plain.Id, immediateRevocation: true));
        // Revoking an already revoked license returns false.
        Assert.False(await LicenseManager.RevokeLicenseAsync(plain.Id, immediateRevocation: true));
        // Both grants are still counted by sys identifier, including the revoked one. Filtering on
        // Active leaves only the ordered grant.
        Assert.Equal(2, (await LicenseManager.GetEntitledLicensesAsync(0, 0, order.AccountId, customer, licenseSysIdentifier: "pro")).Count);
        Assert.Equal(ordered.Id, Assert.Single(await LicenseManager.GetEntitledLicensesAsync(0, 0, order.AccountId, status: EntityStatus.Active)).Id);
    }
}
