using TorroZo.Common.Messaging;

namespace TorroZo.Data.Messaging;

public static class MailAccountCommand
{
    /// <summary>The user's own mailboxes in the account and those shared with the user from any owner; deleted ones left out.</summary>
    public static async Task<MailAccountCollection> GetAuthorizedMailAccountsAsync(long accountId, long userId, bool includeDeleted) =>
        (await EntityStore.ListAsync<MailAccount>(a => (includeDeleted || a.Status != EntityStatus.Deleted) &&
            ((a.OwnerAccountId == accountId && a.OwnerUserId == userId) || a.AuthorizedUserIds?.Contains(userId) == true)))
        .ToCollection<MailAccount, MailAccountCollection>();

    public static async Task<MailAccountCollection> GetMailAccountsByDomainIdAsync(long domainId, EntityStatus[] statuses) =>
        (await EntityStore.ListAsync<MailAccount>(a => a.DomainId == domainId && (statuses == null || statuses.Length == 0 || statuses.Contains(a.Status))))
        .ToCollection<MailAccount, MailAccountCollection>();

    /// <summary>Active mailboxes whose last spam report is older than the checkpoint, or that never had one.</summary>
    public static async Task<MailAccountCollection> GetMailAccountsForSpamReportAsync(DateTime lastCheckpoint) =>
        (await EntityStore.ListAsync<MailAccount>(a => a.Status == EntityStatus.Active &&
            (a.LastSpamReportSentOnUtc == null || a.LastSpamReportSentOnUtc < lastCheckpoint)))
        .ToCollection<MailAccount, MailAccountCollection>();

    public static Task<MailAccount> GetMailAccountAsync(long id) => EntityStore.GetAsync<MailAccount>(id);

    public static Task<MailAccount> RefreshMailAccountSpamReportDateAsync(long id) =>
        EntityStore.ChangeAsync<MailAccount>(id, a => a.LastSpamReportSentOnUtc = DateTime.UtcNow);
}
