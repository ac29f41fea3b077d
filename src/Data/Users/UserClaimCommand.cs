/*
 * Reads all claims of one user from EntityStore and wraps them in a UserClaimCollection.
 */
using TorroZo.Common.Users;

namespace TorroZo.Data.Users;

public static class UserClaimCommand
{
    public static async Task<UserClaimCollection> GetClaimsAsync(long userId) =>
        (await EntityStore.ListAsync<UserClaim>(c => c.UserId == userId)).ToCollection<UserClaim, UserClaimCollection>();
}
