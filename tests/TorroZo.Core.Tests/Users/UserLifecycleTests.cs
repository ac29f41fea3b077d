/*
 * Tests a user's life in a fresh account. Creation sends a user-created notice, a repeated
 * username fails, and passwords are validated. Details and the security stamp are updated, a reset
 * request puts a tokened link into the reset workflow's input, and an access fingerprint is tied
 * to the user. Deletion marks the user Deleted so the password no longer validates. Both workflows
 * post to one listener, whose body count shows which of them fired.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Security;
using TorroZo.Common.Users;
using TorroZo.Common.Workflows;
using TorroZo.Core.Tests.WorkflowTests;
using TorroZo.Core.Users;
using TorroZo.Data;

namespace TorroZo.Core.Tests.UserTests;

public class UserLifecycleTests
{
    [Fact]
    public async Task UsersAreCreatedValidatedUpdatedAndDeletedWithTheirWorkflows()
    {
        var account = await EntityStore.InsertAsync(new TorroZoAccount { Name = "Shop", Status = EntityStatus.Active });
        using var hook = TestHost.StaffChat();
        // This workflow fires only for users with an email. The reset workflow fires only when its
        // link starts with the expected reset path.
        await WorkflowEngineTests.DesignAsync(account.Id, WorkflowExecutionTriggerType.User_UserCreated, "{% if user.Email != blank %}true{% endif %}", hook.Url);
        var reset = await WorkflowEngineTests.DesignAsync(account.Id, WorkflowExecutionTriggerType.User_PasswordResetRequested,
            "{% if password_reset_link contains 'https://127.0.0.1:5000/account/forgot-password/reset/' %}true{% endif %}", hook.Url);

        var created = await TorroZoUserManager.CreateUserAsync(new TorroZoUser { Username = "ann", Email = "ann@x.test" }, account.Id,
            userContactDetails: new Contact { FirstName = "Ann" }, password: "pw1");
        Assert.Equal(UserActionResultDescriber.Succeeded, created.Result);
        Assert.Single(hook.Bodies);
        // A second "ann" in the same account is expected to fail.
        Assert.Equal(UserActionResultDescriber.Failed, (await TorroZoUserManager.CreateUserAsync(new TorroZoUser { Username = "ann" }, account.Id)).Result);

        Assert.Null(await TorroZoUserManager.ValidateUserAsync(account.Id, "ann", "pw2"));
        Assert.Equal(created.UserId, (await TorroZoUserManager.ValidateUserAsync(account.Id, "ann", "pw1")).Id);
        // The email is looked up in normalized upper case, and the contact's first name comes back
        // with the user.
        Assert.Equal("Ann", (await TorroZoUserManager.GetUserAsync(account.Id, normalizedEmail: "ANN@X.TEST")).AssociatedContactFirstName);

        var user = created.User;
        user.PhoneNumber = "1";
        // When resetPassword is given a manual password, that password is set directly, so "pw2"
        // validates below.
        var updated = await TorroZoUserManager.UpdateUserAsync(user, account.Id, resetPassword: true, manualPassword: "pw2", triggerWorkflow: false);
        Assert.Equal("1", updated.User.PhoneNumber);
        await TorroZoUserManager.SetSecurityStampAsync(user.Id, "stamp");
        Assert.Equal("stamp", await TorroZoUserManager.GetSecurityStampAsync(user.Id));
        Assert.NotNull(await TorroZoUserManager.ValidateUserAsync(account.Id, "ann", "pw2"));

        // A reset with no manual password, requested for site 9, is expected to run the reset
        // workflow with a link.
        await TorroZoUserManager.UpdateUserAsync(user, account.Id, resetPassword: true, requestedBySiteId: 9, triggerWorkflow: false);
        Assert.Equal(2, hook.Bodies.Count); // the created user and the reset (the password changed event has no link)
        var token = await UserTokenManager.GetTokenAsync(user.Id, "oe:user:validation", TorroZoTokens.User.Purpose.PasswordReset);
        var workflow = Assert.Single(await EntityStore.ListAsync<Workflow>(w => w.WorkflowDefinitionId == reset.Definition.Id));
        // The link in the stored workflow input is expected to carry the user id and the token
        // issued for the PasswordReset purpose.
        Assert.Contains($"reset/{user.Id}?token={token}", workflow.CurrentStageJsonInput);

        // The fingerprint is tied to the account, site 9 and the user, and it is expected to find
        // the user again.
        Assert.True(await TorroZoUserManager.GenerateUserAccessFingerprintAsync(account.Id, 9, user.Id, "fp"));
        Assert.Equal(user.Id, (await TorroZoUserManager.GetUserByFingerprintAsync(account.Id, 9, "fp")).Id);

        // Deletion keeps the user row with status Deleted, and sign-in with "pw2" then fails.
        Assert.Equal(UserActionResultDescriber.Succeeded, (await TorroZoUserManager.DeleteAsync(user.Id, account.Id)).Result);
        Assert.Equal(EntityStatus.Deleted, (await TorroZoUserManager.GetUserAsync(user.Id)).Status);
        Assert.Null(await TorroZoUserManager.ValidateUserAsync(account.Id, "ann", "pw2"));
    }
}
