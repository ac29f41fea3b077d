/*
 * Creates, updates, fetches, lists and deletes account custom roles through EntityStore. It also
 * turns a user's role associations into role names: it first collects the role ids, then looks up
 * the roles.
 */
using TorroZo.Common.Accounts;

namespace TorroZo.Data.Accounts;

public static class AccountCustomRoleCommand
{
    public static Task<AccountCustomRole> CreateNewAccountCustomRoleAsync(AccountCustomRole role) => EntityStore.InsertAsync(role);

    public static Task<AccountCustomRole> UpdateAccountCustomRoleAsync(AccountCustomRole role) => EntityStore.UpdateAsync(role);

    public static Task<AccountCustomRole> GetAccountCustomRoleAsync(long id) => EntityStore.GetAsync<AccountCustomRole>(id);

    /// <summary>
    /// An AccountId of zero or below lists roles of every account. Keyword matching narrows by name
    /// before the page is cut.
    /// </summary>
    public static async Task<AccountCustomRoleCollection> GetAccountCustomRolesAsync(AccountCustomRoleQuery query) =>
        (await EntityStore.ListAsync<AccountCustomRole>(r => (query.AccountId <= 0 || r.AccountId == query.AccountId)
            && r.Name.MatchesKeywords(query.NameKeywords)))
        .Page<AccountCustomRole, AccountCustomRoleCollection>(query.PageIndex, query.PageSize);

    /// <summary>The names of the custom roles the user is associated with.</summary>
    public static async Task<IList<string>> GetRolesForUserAsync(long userId)
    {
        // The role-id set collapses repeat associations, so each role yields its name once. A user
        // with no associations gets an empty list.
        var roleIds = (await EntityStore.ListAsync<AccountUserRoleAssociation>(a => a.UserId == userId)).Select(a => a.RoleId).ToHashSet();
        return (await EntityStore.ListAsync<AccountCustomRole>(r => roleIds.Contains(r.Id))).Select(r => r.Name).ToList();
    }

    public static Task<bool> DeleteAccountCustomRoleAsync(long id) => EntityStore.DeleteAsync<AccountCustomRole>(id);
}
