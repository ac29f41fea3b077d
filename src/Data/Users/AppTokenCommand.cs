/*
 * Looks up, creates and revokes app tokens in EntityStore. Every list query goes through
 * ListAsync, which awaits the store's whole filtered list and then yields its tokens one by one as
 * an async stream.
 */
using TorroZo.Common.Users;

namespace TorroZo.Data.Users;

public static class AppTokenCommand
{
    public static async ValueTask<AppToken> FindByIdAsync(long id) => await EntityStore.GetAsync<AppToken>(id);

    /// <summary>
    /// A null status or type matches any token. Subject and client must be exactly equal, so a null
    /// subject matches only tokens whose Subject is null.
    /// </summary>
    public static IAsyncEnumerable<AppToken> FindAsync(string subject, string client, string status, AppTokenType? type) =>
        ListAsync(t => t.Subject == subject && t.ClientId == client && (status == null || t.TokenStatus == status)
                       && (type == null || t.TokenType == type));

    public static IAsyncEnumerable<AppToken> FindByApplicationIdAsync(long appClientId) => ListAsync(t => t.AppClientId == appClientId);

    public static IAsyncEnumerable<AppToken> FindByAuthorizationIdAsync(long authorizationId) =>
        ListAsync(t => t.AuthorizationId == authorizationId);

    public static IAsyncEnumerable<AppToken> FindBySubjectAsync(string subject) => ListAsync(t => t.Subject == subject);

    public static async Task<AppToken> CreateToken(AppToken token)
    {
        // A creation time set by the caller is kept; only the default DateTime is replaced with
        // the current UTC time.
        if (token.CreatedOnUtc == default) token.CreatedOnUtc = DateTime.UtcNow;
        return await EntityStore.InsertAsync(token);
    }

    public static Task<AppToken> RevokeAsync(long id) => EntityStore.ChangeAsync<AppToken>(id, t => t.TokenStatus = "revoked");

    private static async IAsyncEnumerable<AppToken> ListAsync(Func<AppToken, bool> where)
    {
        foreach (var token in await EntityStore.ListAsync(where)) yield return token;
    }
}
