/*
 * Typed collection of licences over the shared entity collection base.
 */
namespace TorroZo.Common.Licensing;

public class LicenseCollection : BaseEntityCollection<License>
{
}
