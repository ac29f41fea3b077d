/*
 * Creates, updates, reads, lists and deletes the associations that give a user a custom role in an
 * account, all through EntityStore.
 */
using TorroZo.Common.Accounts;

namespace TorroZo.Data.Accounts;

public static class AccountUserRoleAssociationCommand
{
    public static Task<AccountUserRoleAssociation> CreateNewAccountUserRoleAssociationAsync(AccountUserRoleAssociation model) =>
        EntityStore.InsertAsync(model);

    public static Task<AccountUserRoleAssociation> UpdateAccountUserRoleAssociationAsync(AccountUserRoleAssociation model) =>
        EntityStore.UpdateAsync(model);

    public static Task<AccountUserRoleAssociation> GetAccountUserRoleAssociationAsync(long id) =>
        EntityStore.GetAsync<AccountUserRoleAssociation>(id);

    /// <summary>
    /// Each of the account, user and role filters applies only when its id is positive. A query
    /// with all three at zero lists every association, paged.
    /// </summary>
    public static async Task<AccountUserRoleAssociationCollection> GetAccountUserRoleAssociationsAsync(
        AccountUserRoleAssociationQuery query) =>
        (await EntityStore.ListAsync<AccountUserRoleAssociation>(a => (query.AccountId <= 0 || a.AccountId == query.AccountId)
            && (query.UserId <= 0 || a.UserId == query.UserId) && (query.RoleId <= 0 || a.RoleId == query.RoleId)))
        .Page<AccountUserRoleAssociation, AccountUserRoleAssociationCollection>(query.PageIndex, query.PageSize);

    public static Task<bool> DeleteAccountUserRoleAssociationAsync(long id) =>
        EntityStore.DeleteAsync<AccountUserRoleAssociation>(id);

    /// <summary>
    /// Removes every association between this user and role, in any account. It returns true only
    /// when at least one row was deleted, so no match gives false.
    /// </summary>
    public static async Task<bool> DeleteAccountUserRoleAssociationAsync(long userId, long roleId)
    {
        var ids = (await EntityStore.ListAsync<AccountUserRoleAssociation>(a => a.UserId == userId && a.RoleId == roleId))
            .Select(a => a.Id);
        return await EntityStore.DeleteManyAsync<AccountUserRoleAssociation>(ids) > 0;
    }
}
