/*
 * Typed collection of licence entitlements over the shared collection base.
 */
namespace TorroZo.Common.Licensing;

public class LicenseEntitlementCollection : BaseEntityCollection<LicenseEntitlement>
{
}
