/*
 * Lists active mail servers, either all of them or only those whose public IP address equals the
 * given string.
 */
using TorroZo.Common.Messaging;

namespace TorroZo.Data.Messaging;

public static class MailServerCommand
{
    /// <summary>
    /// String equality is ordinal, so the ip must be in the same text form as the stored one.
    /// </summary>
    public static async Task<TorroZoMailServerCollection> GetAuthorizedMailServersByIpAsync(string ip) =>
        (await EntityStore.ListAsync<TorroZoMailServer>(s => s.Status == EntityStatus.Active && s.PublicIpAddress == ip))
        .ToCollection<TorroZoMailServer, TorroZoMailServerCollection>();

    public static async Task<TorroZoMailServerCollection> GetAllAuthorizedMailServers() =>
        (await EntityStore.ListAsync<TorroZoMailServer>(s => s.Status == EntityStatus.Active)).ToCollection<TorroZoMailServer, TorroZoMailServerCollection>();
}
