using TorroZo.Common.Accounts;

namespace TorroZo.Data.Accounts;

public static class AccountCustomRoleCommand
{
    public static Task<AccountCustomRole> CreateNewAccountCustomRoleAsync(AccountCustomRole role) => EntityStore.InsertAsync(role);

    public static Task<AccountCustomRole> UpdateAccountCustomRoleAsync(AccountCustomRole role) => EntityStore.UpdateAsync(role);

    public static Task<AccountCustomRole> GetAccountCustomRoleAsync(long id) => EntityStore.GetAsync<AccountCustomRole>(id);

    public static async Task<AccountCustomRoleCollection> GetAccountCustomRolesAsync(AccountCustomRoleQuery query) =>
        (await EntityStore.ListAsync<AccountCustomRole>(r => (query.AccountId <= 0 || r.AccountId == query.AccountId)
            && r.Name.MatchesKeywords(query.NameKeywords)))
        .Page<AccountCustomRole, AccountCustomRoleCollection>(query.PageIndex, query.PageSize);

    public static Task<bool> DeleteAccountCustomRoleAsync(long id) => EntityStore.DeleteAsync<AccountCustomRole>(id);
}
