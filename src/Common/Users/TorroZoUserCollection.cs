/*
 * A typed collection of TorroZoUser entities over the shared base collection.
 */
namespace TorroZo.Common.Users;

public class TorroZoUserCollection : BaseEntityCollection<TorroZoUser>
{
}
