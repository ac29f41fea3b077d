/*
 * Returns a user's claims from UserClaimCommand, or an empty collection without a query when the
 * id is not positive.
 */
using System.Threading.Tasks;
using TorroZo.Common.Users;
using TorroZo.Data.Users;

namespace TorroZo.Core.Users;

public class UserClaimManager
{
    public static Task<UserClaimCollection> GetClaimsAsync(long id)
    {
        return id <= 0
            ? Task.FromResult(new UserClaimCollection())
            : UserClaimCommand.GetClaimsAsync(id);
    }
}
