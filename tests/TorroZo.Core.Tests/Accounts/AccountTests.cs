/*
 * Exercises the account managers through three tests. The first covers creating and updating
 * accounts, including the staff chat notice an update sends. The second covers fetching by name,
 * status and type, one page at a time. The third covers which accounts a user may act for, either
 * as primary admin or through a custom role association. Names and user ids are built from
 * TestHost.NewId, and each test's filters then search on those values.
 */
using TorroZo.Common.Accounts;
using TorroZo.Core.Accounts;

namespace TorroZo.Core.Tests.Accounts;

public class AccountTests
{
    [Fact]
    public async Task CreateRequiresNameAndTypeAndUpdateSendsTheChatNotice()
    {
        // Creation is expected to give null when either the account type or the name is missing.
        Assert.Null(await AccountManager.CreateAccountAsync(new TorroZoAccount { Name = "No type" }));
        Assert.Null(await AccountManager.CreateAccountAsync(new TorroZoAccount { AccountType = TorroZoAccountType.Business }));
        var name = $"Acme {TestHost.NewId()}";
        var account = await AccountManager.CreateAccountAsync(new TorroZoAccount { Name = name, AccountType = TorroZoAccountType.Business, Status = EntityStatus.Active });
        Assert.True(account.Id > 0);
        Assert.Equal(name, (await AccountManager.GetAccountAsync(account.Id)).Name);

        // The chat is opened only after the account was created, so the single body checked below
        // belongs to the update.
        using var chat = TestHost.StaffChat();
        account.Name = name + " Co";
        Assert.Equal(account.Id, (await AccountManager.UpdateAccountAsync(account)).Id);
        // The notice must hold "#", the id and "_", then the start of the name lower-cased with a
        // dash after it, as "acme-" for "Acme … Co".
        Assert.Contains($"#{account.Id}_acme-", Assert.Single(chat.Bodies));
        Assert.Contains("updated", chat.Bodies[0]);

        // An account that cannot be loaded is not updated, and nothing is sent.
        Assert.Null(await AccountManager.UpdateAccountAsync(new TorroZoAccount { Id = long.MaxValue, Name = "x" }));
        Assert.Single(chat.Bodies);
    }

    [Fact]
    public async Task FetchFiltersByNameStatusAndTypeAndPages()
    {
        var key = $"Fetch{TestHost.NewId()}";
        foreach (var (suffix, type) in new[] { ("a", TorroZoAccountType.Business), ("b", TorroZoAccountType.Business), ("c", TorroZoAccountType.Individual) })
            await AccountManager.CreateAccountAsync(new TorroZoAccount { Name = key + suffix, AccountType = type, Status = EntityStatus.Active });

        // Three accounts share the key, and the Business filter keeps "a" and "b". Status
        // Undefined does not drop them. Sorted by name, page 1 of size 1 must give "b", so page
        // numbers count from 0 here. The total still reports both matches.
        var page = await AccountManager.FetchAccountsAsync(1, 1, key, "name", EntityStatus.Undefined, TorroZoAccountType.Business);
        Assert.Equal(key + "b", Assert.Single(page).Name);
        Assert.Equal(2, page.TotalRecordsCount);
        // All three were created Active, so a filter on Deleted finds none of them.
        Assert.Empty(await AccountManager.FetchAccountsAsync(0, 10, key, status: EntityStatus.Deleted));
    }

    [Fact]
    public async Task AuthorisedAccountsComeFromAdminshipAndRoles()
    {
        var userId = TestHost.NewId();
        // User id 0 is expected to get an empty list, not null.
        Assert.Empty(await AccountManager.GetAuthorizedAccountsByUserIdAsync(0));
        var owned = await AccountManager.CreateAccountAsync(new TorroZoAccount { Name = "Owned", AccountType = TorroZoAccountType.Business, PrimaryAdminUserId = userId });
        var other = await AccountManager.CreateAccountAsync(new TorroZoAccount { Name = "Other", AccountType = TorroZoAccountType.Business });

        var role = await AccountCustomRoleManager.CreateAccountCustomRoleAsync(new AccountCustomRole { AccountId = other.Id, Name = "Clerk" });
        // A role with no Name is refused with null.
        Assert.Null(await AccountCustomRoleManager.CreateAccountCustomRoleAsync(new AccountCustomRole { AccountId = other.Id }));
        role.Name = "Senior clerk";
        Assert.Equal("Senior clerk", (await AccountCustomRoleManager.UpdateAccountCustomRoleAsync(role)).Name);
        Assert.Equal(role.Id, Assert.Single(await AccountCustomRoleManager.GetAccountCustomRolesAsync(new AccountCustomRoleQuery { AccountId = other.Id })).Id);

        var association = await AccountUserRoleAssociationManager.CreateAccountUserRoleAssociationAsync(
            new AccountUserRoleAssociation { AccountId = other.Id, UserId = userId, RoleId = role.Id });
        Assert.Equal(role.Id, (await AccountUserRoleAssociationManager.GetAccountUserRoleAssociationAsync(association.Id)).RoleId);
        // Assert.Equal on sequences also checks order, so the owned account must come before the
        // one reached through the role.
        Assert.Equal(new[] { owned.Id, other.Id }, (await AccountManager.GetAuthorizedAccountsByUserIdAsync(userId)).Select(a => a.Id));

        // Removing the association by user and role leaves only the adminship, so the owned
        // account is the one left below.
        Assert.True(await AccountUserRoleAssociationManager.DeleteAccountUserRoleAssociationAsync(userId, role.Id));
        Assert.Empty(await AccountUserRoleAssociationManager.GetAccountUserRoleAssociationsAsync(new AccountUserRoleAssociationQuery { UserId = userId }));
        Assert.Equal(owned.Id, Assert.Single(await AccountManager.GetAuthorizedAccountsByUserIdAsync(userId)).Id);
        Assert.True(await AccountCustomRoleManager.DeleteAccountCustomRoleAsync(role.Id));
        Assert.Null(await AccountCustomRoleManager.GetAccountCustomRoleAsync(role.Id));
    }
}
