/*
 * Tests creating a user together with a new contact and customer in a fresh account. The user is
 * then expected to be found by its customer, as the account's primary admin and by an external
 * login, with its claims and custom roles readable. A password-reset workflow that posts to a
 * staff chat listener is designed first, so each password hash change can be counted.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Customers;
using TorroZo.Common.Entities;
using TorroZo.Common.Users;
using TorroZo.Common.Workflows;
using TorroZo.Core.Customers;
using TorroZo.Core.Tests.WorkflowTests;
using TorroZo.Core.Users;
using TorroZo.Data;

namespace TorroZo.Core.Tests.UserTests;

public class CustomerUserTests
{
    [Fact]
    public async Task AUserMadeForANewCustomerIsFoundByCustomerLoginAndAsPrimaryAdminAndIsToldOfItsNewPassword()
    {
        var account = await EntityStore.InsertAsync(new TorroZoAccount { Name = "Shop", Status = EntityStatus.Active });
        var group = await EntityStore.InsertAsync(new EntityCategory { EntityType = EntityType.Customer, Status = EntityStatus.Active });
        // The listener takes over the staff chat webhook url and is closed when the test ends.
        using var hook = TestHost.StaffChat();
        // The template outputs true only when password_changed is set, so the listener counts only
        // password change notices.
        await WorkflowEngineTests.DesignAsync(account.Id, WorkflowExecutionTriggerType.User_PasswordResetRequested,
            "{% if password_changed %}true{% endif %}", hook.Url);

        // An empty user is expected to throw a TorroZoException.
        Assert.Throws<TorroZoException>(() => TorroZoUserManager.CreateUserForCustomerAsync(new TorroZoUser(), account.Id).GetAwaiter().GetResult());
        // The customer gets the group and the password "pw". Because triggerWorkflow is false, the
        // listener's count starts at zero here.
        var created = await TorroZoUserManager.CreateUserForCustomerAsync(new TorroZoUser { Username = "cy", Email = "cy@x.test" }, account.Id,
            new Contact { FirstName = "Cy" }, new Customer { Name = "Cy Ltd" }, createdWithCustomerGroupIds: [group.Id], password: "pw", triggerWorkflow: false);
        Assert.Equal(UserActionResultDescriber.Succeeded, created.Result);
        var customerId = created.User.AssociatedCustomerId;
        Assert.Equal("Cy Ltd", (await CustomerManager.GetCustomerAsync(customerId)).Name);
        Assert.Equal(group.Id, Assert.Single(await CustomerGroupManager.GetCustomerGroupsAsync(customerId)).Id);
        Assert.Equal(created.UserId, Assert.Single(await TorroZoUserManager.GetUsersAsync(0, 10, account.Id, associatedCustomerId: customerId)).Id);
        // The first user of the new account is expected to be its primary admin.
        Assert.Equal(created.UserId, (await TorroZoUserManager.GetPrimaryAdminUserAsync(account.Id)).Id);

        await EntityStore.InsertAsync(new UserLogin { UserId = created.UserId, LoginProvider = "oidc", ProviderKey = "k" + created.UserId });
        // The lookup gives only the provider and the key, with no user id.
        Assert.Equal(created.UserId, (await TorroZoUserManager.GetUserAsync(new UserLogin { LoginProvider = "oidc", ProviderKey = "k" + created.UserId })).Id);
        await EntityStore.InsertAsync(new UserClaim { UserId = created.UserId, ClaimType = "role", ClaimValue = "buyer" });
        Assert.Equal("buyer", Assert.Single(await UserClaimManager.GetClaimsAsync(created.UserId)).ClaimValue);
        var role = await EntityStore.InsertAsync(new AccountCustomRole { AccountId = account.Id, Name = "Editor" });
        await EntityStore.InsertAsync(new AccountUserRoleAssociation { AccountId = account.Id, UserId = created.UserId, RoleId = role.Id });
        Assert.Equal(["Editor"], await TorroZoRoleManager.GetRolesForUserAsync(created.UserId));

        var hash = Crypto.HashPassword("pw2");
        // Setting the hash with the account id is expected to send one notice. Without the account
        // id, the user's own account is used and a second notice follows.
        Assert.True(await TorroZoUserManager.SetPasswordHashAsync(created.UserId, hash, account.Id));
        Assert.Equal(hash, await TorroZoUserManager.GetPasswordHashAsync(created.UserId));
        Assert.Single(hook.Bodies); // the password changed notice's workflow
        Assert.True(await TorroZoUserManager.SetPasswordHashAsync(created.UserId, hash)); // the account is the user's own
        Assert.Equal(2, hook.Bodies.Count);
    }
}
