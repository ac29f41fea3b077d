/*
 * A typed collection of UserClaim entities over the shared base collection.
 */
namespace TorroZo.Common.Users;

public class UserClaimCollection : BaseEntityCollection<UserClaim>
{
}
