/*
 * Checks custom-role input before passing it to the role command layer, and returns null or false
 * for rejected input without calling that layer. Create needs a positive account id and a
 * non-empty name. Update also needs a positive role id. Get and delete need a positive id, and the
 * list query is forwarded unchecked.
 */
using TorroZo.Common.Accounts;
using TorroZo.Data.Accounts;

namespace TorroZo.Core.Accounts;

public class AccountCustomRoleManager
{
    public static async Task<AccountCustomRole> CreateAccountCustomRoleAsync(AccountCustomRole model)
    {
        // A null model makes the lifted comparison false, so Name is read only on a non-null
        // model; Id is not checked because a new role has none yet.
        if (model?.AccountId > 0 && model.Name.IsNotNullOrEmpty())
        {
            return await AccountCustomRoleCommand.CreateNewAccountCustomRoleAsync(model);
        }

        return await Task.FromResult<AccountCustomRole>(null);
    }

    public static async Task<AccountCustomRole> UpdateAccountCustomRoleAsync(AccountCustomRole model)
    {
        if (model != null && model.Id > 0 && model.AccountId > 0 && model.Name.IsNotNullOrEmpty())
        {
            return await AccountCustomRoleCommand.UpdateAccountCustomRoleAsync(model);
        }

        return await Task.FromResult<AccountCustomRole>(null);
    }

    public static async Task<AccountCustomRole> GetAccountCustomRoleAsync(long accountCustomRoleId)
    {
        if (accountCustomRoleId > 0)
        {
            return await AccountCustomRoleCommand.GetAccountCustomRoleAsync(accountCustomRoleId);
        }

        return await Task.FromResult<AccountCustomRole>(null);
    }

    public static async Task<AccountCustomRoleCollection> GetAccountCustomRolesAsync(AccountCustomRoleQuery query)
    {
        return await AccountCustomRoleCommand.GetAccountCustomRolesAsync(query);
    }

    public static async Task<bool> DeleteAccountCustomRoleAsync(long id)
    {
        if (id > 0)
        {
            return await AccountCustomRoleCommand.DeleteAccountCustomRoleAsync(id);
        }

        return await Task.FromResult(false);
    }
}
