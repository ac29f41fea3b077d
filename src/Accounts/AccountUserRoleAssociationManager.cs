/*
 * Forwards each association operation straight to the association command layer, with no
 * validation or null handling here, so ids and models reach it as received. Deletion works either
 * by association id or by a pair of ids.
 */
using TorroZo.Common.Accounts;
using TorroZo.Data.Accounts;

namespace TorroZo.Core.Accounts;

public class AccountUserRoleAssociationManager
{
    public static async Task<AccountUserRoleAssociation> CreateAccountUserRoleAssociationAsync(
        AccountUserRoleAssociation model)
    {
        return await AccountUserRoleAssociationCommand.CreateNewAccountUserRoleAssociationAsync(model);
    }

    public static async Task<AccountUserRoleAssociation> UpdateAccountUserRoleAssociationAsync(
        AccountUserRoleAssociation model)
    {
        return await AccountUserRoleAssociationCommand.UpdateAccountUserRoleAssociationAsync(model);
    }

    public static async Task<AccountUserRoleAssociation> GetAccountUserRoleAssociationAsync(
        long accountUserRoleAssociationId)
    {
        return await AccountUserRoleAssociationCommand.GetAccountUserRoleAssociationAsync(
            accountUserRoleAssociationId);
    }

    public static async Task<AccountUserRoleAssociationCollection> GetAccountUserRoleAssociationsAsync(
        AccountUserRoleAssociationQuery query)
    {
        return await AccountUserRoleAssociationCommand.GetAccountUserRoleAssociationsAsync(query);
    }

    public static async Task<bool> DeleteAccountUserRoleAssociationAsync(long id)
    {
        return await AccountUserRoleAssociationCommand.DeleteAccountUserRoleAssociationAsync(id);
    }

    /// <summary>
    /// The uid and rid pair is forwarded in this order to the matching command overload, so callers
    /// must not swap them.
    /// </summary>
    public static async Task<bool> DeleteAccountUserRoleAssociationAsync(long uid, long rid)
    {
        return await AccountUserRoleAssociationCommand.DeleteAccountUserRoleAssociationAsync(uid, rid);
    }
}
