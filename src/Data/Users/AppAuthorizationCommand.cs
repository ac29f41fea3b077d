/*
 * Stores and looks up app authorizations and returns the lookups as async streams. Each Find
 * method goes through ListAsync, which loads the full matching list from the entity store and then
 * yields it item by item. Because of that, nothing is read until the stream is enumerated.
 */
using System.Collections.Immutable;
using TorroZo.Common.Users;

namespace TorroZo.Data.Users;

public static class AppAuthorizationCommand
{
    public static async ValueTask<AppAuthorization> CreateAsync(AppAuthorization authorization)
    {
        // A null authorization returns null without touching the store.
        if (authorization == null) return null;
        // A creation time that is already set is kept; only the default value is replaced with the
        // current UTC time.
        if (authorization.CreatedOnUtc == default) authorization.CreatedOnUtc = DateTime.UtcNow;
        return await EntityStore.InsertAsync(authorization);
    }

    /// <summary>
    /// Returns false for null; otherwise returns the store's delete result for its Id.
    /// </summary>
    public static async ValueTask<bool> DeleteAsync(AppAuthorization authorization) =>
        authorization != null && await EntityStore.DeleteAsync<AppAuthorization>(authorization.Id);

    public static async ValueTask<AppAuthorization> FindByIdAsync(long id) => await EntityStore.GetAsync<AppAuthorization>(id);

    /// <summary>Null filters match all; a default scopes array sets no scope filter, otherwise every scope must be held.</summary>
    public static IAsyncEnumerable<AppAuthorization> FindAsync(string subject, long appClientId, string status,
        string type, ImmutableArray<string> scopes) =>
        ListAsync(a => a.Subject == subject && a.AppClientId == appClientId
                       && (status == null || a.AuthorizationStatus == status)
                       && (type == null || a.AuthorizationType == type)
                       && (scopes.IsDefault || scopes.All(s => a.Scopes.Contains(s))));

    public static IAsyncEnumerable<AppAuthorization> FindByApplicationIdAsync(long appClientId) =>
        ListAsync(a => a.AppClientId == appClientId);

    public static IAsyncEnumerable<AppAuthorization> FindBySubjectAsync(string subject) => ListAsync(a => a.Subject == subject);

    private static async IAsyncEnumerable<AppAuthorization> ListAsync(Func<AppAuthorization, bool> where)
    {
        // The whole list is awaited once before the first item is yielded.
        foreach (var authorization in await EntityStore.ListAsync(where)) yield return authorization;
    }
}
