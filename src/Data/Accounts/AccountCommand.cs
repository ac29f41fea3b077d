/*
 * Reads and writes TorroZoAccount records through EntityStore. Finding a user's accounts takes two
 * queries: the user's role associations give a set of account ids, and that set is matched
 * together with the accounts the user is primary admin of. Listing filters by name keywords,
 * status and type, then sorts and pages.
 */
using TorroZo.Common.Accounts;

namespace TorroZo.Data.Accounts;

public static class AccountCommand
{
    /// <summary>The accounts whose primary admin is the user, or where the user holds a role.</summary>
    public static async Task<TorroZoAccountCollection> GetAuthorizedAccountsByUserId(long userId)
    {
        // A HashSet makes the Contains test cheap and collapses duplicates, for example a user
        // holding three roles in one account yields that account id once.
        var accountIds = (await EntityStore.ListAsync<AccountUserRoleAssociation>(a => a.UserId == userId))
            .Select(a => a.AccountId).ToHashSet();
        // Each account is tested once, so an account where the user is both primary admin and a
        // role holder is returned once.
        return (await EntityStore.ListAsync<TorroZoAccount>(a => a.PrimaryAdminUserId == userId || accountIds.Contains(a.Id)))
            .ToCollection<TorroZoAccount, TorroZoAccountCollection>();
    }

    public static Task<TorroZoAccount> GetAccountAsync(long accountId, bool skipCache = false) =>
        EntityStore.GetAsync<TorroZoAccount>(accountId);

    public static async Task<TorroZoAccountCollection> FetchAccountsAsync(int pageIndex, int pageSize, string nameKeywords,
        string sort, EntityStatus? status, TorroZoAccountType? accountType, bool skipCache)
    {
        // A null status or account type switches that filter off, so passing both as null filters
        // by keywords only.
        var accounts = (await EntityStore.ListAsync<TorroZoAccount>(a => a.Name.MatchesKeywords(nameKeywords)
            && (status == null || a.Status == status) && (accountType == null || a.AccountType == accountType)));
        // The sort text is lowercased first, so "Name DESC" orders descending. Null, empty or
        // unknown sort text keeps the store's order before paging.
        return (sort?.ToLower() switch
        {
            "name" or "name asc" => accounts.OrderBy(a => a.Name),
            "name desc" => accounts.OrderByDescending(a => a.Name),
            _ => accounts.AsEnumerable()
        }).Page<TorroZoAccount, TorroZoAccountCollection>(pageIndex, pageSize);
    }

    public static Task<TorroZoAccount> CreateAccountAsync(TorroZoAccount account) => EntityStore.InsertAsync(account);

    public static Task<TorroZoAccount> UpdateAccountAsync(TorroZoAccount account) => EntityStore.UpdateAsync(account);
}
