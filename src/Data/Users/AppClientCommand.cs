/*
 * Reads and writes app clients through the entity store, by numeric id or by client id string.
 * Both SetClientSecretAsync overloads load the client in their own way and then hand it to
 * SetSecretAsync, which writes the new secret.
 */
using TorroZo.Common.Users;

namespace TorroZo.Data.Users;

public static class AppClientCommand
{
    public static async ValueTask<AppClient> GetAppClientAsync(long id, bool skipCache = false) =>
        await EntityStore.GetAsync<AppClient>(id);

    /// <summary>The client with the client id; when a secret is given it must match too.</summary>
    public static async ValueTask<AppClient> GetAppClientAsync(string clientId, string clientSecret = null) =>
        (await EntityStore.ListAsync<AppClient>(c => c.ClientId == clientId
                                                     && (clientSecret == null || c.ClientSecret == clientSecret))).FirstOrDefault();

    /// <summary>
    /// Loads every client just to count them.
    /// </summary>
    public static async ValueTask<long> GetTotalAppClientCountAsync() => (await EntityStore.ListAsync<AppClient>()).Count;

    /// <summary>
    /// Null gives null and inserts nothing.
    /// </summary>
    public static async ValueTask<AppClient> CreateAsync(AppClient client) => client == null ? null : await EntityStore.InsertAsync(client);

    public static async ValueTask<AppClient> UpdateClientAsync(AppClient client) => await EntityStore.UpdateAsync(client);

    public static async ValueTask DeleteAsync(AppClient client)
    {
        // A null client is ignored.
        if (client != null) await EntityStore.DeleteAsync<AppClient>(client.Id);
    }

    /// <summary>
    /// Changes only the consent type, through a change applied to the stored row.
    /// </summary>
    public static Task SetContentTypeAsync(long id, AppClientConsentType consentType) =>
        EntityStore.ChangeAsync<AppClient>(id, c => c.ConsentType = consentType);

    /// <summary>
    /// Returns null when the id has no client.
    /// </summary>
    public static async Task<string> GetAppClientSecretAsync(long id) => (await EntityStore.GetAsync<AppClient>(id))?.ClientSecret;

    /// <summary>
    /// Looks up by client id alone, since no secret is passed to the lookup.
    /// </summary>
    public static async Task<bool> SetClientSecretAsync(string clientId, string secret) =>
        await SetSecretAsync(await GetAppClientAsync(clientId), secret);

    public static async Task<bool> SetClientSecretAsync(long id, string secret) =>
        await SetSecretAsync(await EntityStore.GetAsync<AppClient>(id), secret);

    private static async Task<bool> SetSecretAsync(AppClient client, string secret)
    {
        // Returns false when no client was found, and also when the store's update returns null.
        if (client == null) return false;
        client.ClientSecret = secret;
        return await EntityStore.UpdateAsync(client) != null;
    }
}
