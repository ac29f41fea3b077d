/*
 * Stores and looks up per-user tokens keyed by user, login provider and name, all through
 * EntityStore. Several rows may share one key, so reads take the last active row and removal
 * deletes all of them.
 */
using TorroZo.Common.Users;

namespace TorroZo.Data.Users;

public static class UserTokenCommand
{
    public static Task<UserToken> CreateUserTokenAsync(UserToken token) => EntityStore.InsertAsync(token);

    public static Task<UserToken> UpdateUserTokenAsync(UserToken token) => EntityStore.UpdateAsync(token);

    private static Task<List<UserToken>> FindAsync(long userId, string loginProvider, string name) =>
        EntityStore.ListAsync<UserToken>(t => t.UserId == userId && t.LoginProvider == loginProvider && t.Name == name);

    /// <summary>
    /// Inactive rows are skipped; with none active the result is null.
    /// </summary>
    public static async Task<string> GetUserTokenAsync(long userId, string loginProvider, string name) =>
        (await FindAsync(userId, loginProvider, name)).LastOrDefault(t => t.Status == EntityStatus.Active)?.Value;

    /// <summary>
    /// Deletes every row of the key, active or not; with no rows the id list is empty.
    /// </summary>
    public static async Task RemoveTokenAsync(long userId, string loginProvider, string name) =>
        await EntityStore.DeleteManyAsync<UserToken>((await FindAsync(userId, loginProvider, name)).Select(t => t.Id));

    /// <summary>The latest active token of the provider with the value; the caller checks its expiry.</summary>
    public static async Task<UserToken> GetFingerprintTokenAsync(string loginProvider, string value) =>
        (await EntityStore.ListAsync<UserToken>(t => t.LoginProvider == loginProvider && t.Value == value
                                                     && t.Status == EntityStatus.Active)).LastOrDefault();
}
