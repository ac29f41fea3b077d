/*
 * Checks account reads and writes before passing them to the account command layer. Non-positive
 * ids return null, or an empty collection for the authorized-accounts lookup, without calling that
 * layer. Update first confirms the account exists, then sends a webhook notification only after a
 * save that returns the same account.
 */
using TorroZo.Common.Accounts;
using TorroZo.Data.Accounts;

namespace TorroZo.Core.Accounts;

public class AccountManager
{
    public static Task<TorroZoAccountCollection> GetAuthorizedAccountsByUserIdAsync(long currentUserId)
    {
        if (currentUserId <= 0)
        {
            return Task.FromResult(new TorroZoAccountCollection());
        }

        return AccountCommand.GetAuthorizedAccountsByUserId(currentUserId);
    }

    public static async Task<TorroZoAccount> UpdateAccountAsync(TorroZoAccount account)
    {
        if (!(account?.Id > 0))
        {
            return null;
        }

        // The existence check uses GetAccountAsync with caching allowed, so an id that lookup
        // cannot find returns null and nothing is written.
        if ((await GetAccountAsync(account.Id))?.Id != account.Id)
        {
            return null;
        }

        var updatedAccount = await AccountCommand.UpdateAccountAsync(account);
        // A null result or a different id skips the notification but is still returned to the
        // caller.
        if (updatedAccount?.Id == account.Id)
        {
            await SlackWebhook.TorroZoWebhook.SendAsync($"Account {account.Name} updated.", account.Id, account.Name);
        }

        return updatedAccount;
    }

    public static Task<TorroZoAccount> GetAccountAsync(long accountId, bool skipCache = false)
    {
        if (accountId > 0)
        {
            return AccountCommand.GetAccountAsync(accountId, skipCache);
        }

        return Task.FromResult<TorroZoAccount>(null);
    }

    public static Task<TorroZoAccountCollection> FetchAccountsAsync(int pageIndex,
        int pageSize,
        string nameKeywords = null,
        string sort = null,
        EntityStatus? status = null,
        TorroZoAccountType? accountType = null,
        bool skipCache = false)
    {
        // Undefined becomes the nullable default, null, so it is forwarded as no status value.
        if (status == EntityStatus.Undefined)
        {
            status = default;
        }

        return AccountCommand.FetchAccountsAsync(pageIndex, pageSize, nameKeywords, sort, status, accountType
            , skipCache);
    }

    public static async Task<TorroZoAccount> CreateAccountAsync(TorroZoAccount account)
    {
        if (string.IsNullOrEmpty(account?.Name) || account.AccountType == null)
        {
            return null;
        }

        return await AccountCommand.CreateAccountAsync(account);
    }
}
