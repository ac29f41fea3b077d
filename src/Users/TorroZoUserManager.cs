/*
 * Coordinates user accounts on top of TorroZoUserCommand. Each public method checks its ids or
 * strings first, and when they are out of range it returns a failed result, null, false or a
 * completed task without reaching storage. Successful create, update and delete calls raise a
 * UserMessageHelper workflow carrying the trigger for that action, and user creation also posts a
 * Slack notice on a background task. Plain-text passwords are hashed here with Crypto.HashPassword
 * before storage, while resets go through UserTokenManager to mint a token for the reset workflow.
 * Device fingerprints are stored as user tokens keyed by account and site, so the generate and
 * lookup methods must build the same provider name.
 */
using System;
using System.Threading.Tasks;
using TorroZo.Common.Addresses;
using TorroZo.Common.Customers;
using TorroZo.Common.Security;
using TorroZo.Common.Users;
using TorroZo.Common.Workflows;
using TorroZo.Core.Users.MessageTemplates;
using TorroZo.Data.Users;

namespace TorroZo.Core.Users;

public static class TorroZoUserManager
{
    /// <summary>
    /// Lifetime in days given to a fingerprint token when the caller's expiry fails
    /// IsValidSqlDateTime.
    /// </summary>
    private const int DefaultUserFingerprintExpiryInDays = 1;

    #region User CRUD Methods

    /// <summary>
    /// Creates a user that has no id yet. A plain-text password is hashed here so that only the
    /// hash reaches the command, and a null or empty password is passed on as null.
    /// </summary>
    public static async Task<UserActionResult> CreateUserAsync(TorroZoUser user,
        long createdByTorroZoAccountId, long createdAsMemberForTorroZoAccountId = 0, Contact userContactDetails = null,
        long createdByOSiteId = 0, long createdAsContactForCustomerId = 0, string password = null,
        long createdByOperatorUserId = 0, bool triggerWorkflow = true)
    {
        // A null user also takes the failed branch, because the lifted comparison null != 0 is
        // true. Any user whose id is not zero is refused.
        var result = user?.Id != 0
            ? new UserActionResult(UserActionResultDescriber.Failed)
            : await TorroZoUserCommand.CreateUserAsync(user, createdByTorroZoAccountId,
                userContactDetails, createdByOSiteId, createdAsMemberForTorroZoAccountId,
                createdAsContactForCustomerId,
                password.IsNullOrEmpty() ? null : Crypto.HashPassword(password));
        if (result.Result == UserActionResultDescriber.Succeeded)
        {
            // call successes event here
            if (triggerWorkflow)
            {
                new UserMessageHelper(
                        WorkflowExecutionTriggerType.User_UserCreated,
                        ownerAccountId: createdByTorroZoAccountId,
                        operatorUserId: createdByOperatorUserId,
                        siteId: createdByOSiteId,
                        systemEntityRecordId: result.UserId)
                    .InjectParams(result.User, result.Contact, result.Customer)
                    .ProcessImmediateWorkflow();
            }

            // The Slack notice is started without being awaited, so the caller gets the result
            // without waiting on the webhook. It runs after any successful creation, whether or
            // not triggerWorkflow is set.
            ThreadUtils.RunInBackgroundAndForget(Task.Run(async () =>
            {
                // Reloads the user by id when the command result has no user object. This
                // reassigns the captured user parameter.
                user = result.User ?? await GetUserAsync(result.UserId);
                // Only users created as a contact for a customer id above zero produce a Slack
                // message, and that id goes into the message's contacts link.
                if (createdAsContactForCustomerId > 0)
                {
                    await SlackWebhook.TorroZoWebhook.SendAsync($":man_office_worker: New User *{user.AssociatedContactFirstName} {user.AssociatedContactLastName}* created.\n" +
                                                  $"*UTC Time:*  {user.CreatedOnUtc}\n" +
                                                  $"*Username:*  {user.Username}\n" +
                                                  $"*First name:*  {user.AssociatedContactFirstName}\n" +
                                                  $"*Last name:*  {user.AssociatedContactLastName}\n" +
                                                  $"<https://portal.example/ucp/customer/{createdAsContactForCustomerId}/contacts|click here> to check user contact details.", user.OwnerAccountId);
                }
            }));
        }

        return result;
    }

    /// <summary>
    /// Creates a user together with a contact and a customer. Each of these must be either a new
    /// object with no id or an existing record named by its id, never both and never neither.
    /// Example: newContact null with createdForContactId 12 passes, while newContact set together
    /// with createdForContactId 12 throws.
    /// </summary>
    public static async Task<UserActionResult> CreateUserForCustomerAsync(
        TorroZoUser newUser,
        long ownerAccountId,
        Contact newContact = null,
        Customer newCustomer = null,
        Address newAddress = null,
        long createdBySiteId = 0,
        long createdForContactId = 0,
        long createdForCustomerId = 0,
        long[] createdWithCustomerGroupIds = null,
        string password = null,
        long createdByOperatorUserId = 0,
        bool triggerWorkflow = true)
    {
        if (ownerAccountId <= 0)
            throw new TorroZoException("Invalid owner account id.");

        // The owner is stamped onto a new customer before the checks, so the command receives it
        // already scoped to this account.
        if (newCustomer != null)
            newCustomer.OwnerAccountId = ownerAccountId;

        if (newUser == null || newUser.Id > 0)
            throw new TorroZoException("Invalid user data.");

        if ((newContact == null && createdForContactId <= 0) ||
            (newContact != null && newContact.Id > 0) ||
            (newContact != null && createdForContactId > 0))
            throw new TorroZoException("Invalid contact data.");

        if ((newCustomer == null && createdForCustomerId <= 0) ||
            (newCustomer != null && newCustomer.Id > 0) ||
            (newCustomer != null && createdForCustomerId > 0))
            throw new TorroZoException("Invalid customer data.");

        // After the checks above, newUser is non-null and its Id is not positive, so this branch
        // fails only for a negative id.
        var result = newUser?.Id != 0
            ? new UserActionResult(UserActionResultDescriber.Failed)
            : await TorroZoUserCommand.CreateUserForCustomerAsync(newUser, ownerAccountId,
                newContact, newCustomer, newAddress, createdBySiteId, createdForContactId,
                createdForCustomerId, createdWithCustomerGroupIds,
                password.IsNullOrEmpty() ? null : Crypto.HashPassword(password));
        // Unlike CreateUserAsync, both the workflow and the Slack notice here depend on
        // triggerWorkflow. The notice goes out for every successful creation, not only when a
        // customer id is given.
        if (result.Result == UserActionResultDescriber.Succeeded & triggerWorkflow)
        {
            // call successes event here
            new UserMessageHelper(WorkflowExecutionTriggerType.User_UserCreated,
                    ownerAccountId: ownerAccountId,
                    operatorUserId: createdByOperatorUserId,
                    siteId: createdBySiteId,
                    systemEntityRecordId: result.UserId)
                .InjectParams(result.User, result.Contact, result.Customer)
                .ProcessImmediateWorkflow();
            // Send Slack webhook message
            ThreadUtils.RunInBackgroundAndForget(Task.Run(async () =>
            {
                var user = result.User ?? await GetUserAsync(result.UserId);
                await SlackWebhook.TorroZoWebhook.SendAsync($":man_office_worker: New User *{user.AssociatedContactFirstName} {user.AssociatedContactLastName}* created.\n" +
                                              $"*UTC Time:*  {user.CreatedOnUtc}\n" +
                                              $"*Username:*  {user.Username}\n" +
                                              $"*First name:*  {user.AssociatedContactFirstName}\n" +
                                              $"*Last name:*  {user.AssociatedContactLastName}\n" +
                                              $"<https://portal.example/ucp/customer/{createdForCustomerId}/contacts|click here> to check user contact details.", user.OwnerAccountId);
            }));
        }

        return result;
    }

    public static async Task<UserActionResult> DeleteAsync(long id,
        long deleteFromTorroZoAccountId, long deleteFromOSiteId = 0)
    {
        // Ids of zero or less fail without calling the command. The workflow below is considered
        // only after a successful delete.
        var result = id <= 0
            ? new UserActionResult(UserActionResultDescriber.Failed)
            : await TorroZoUserCommand.DeleteAsync(id, deleteFromTorroZoAccountId, deleteFromOSiteId);
        if (result.Result != UserActionResultDescriber.Succeeded) return result;
        // The deleted-user workflow fires only if the user can still be read back by id after the
        // delete. If that lookup returns null, the successful result is returned with no workflow.
        if ((await GetUserAsync(id))?.Id > 0)
        {
            new UserMessageHelper(
                    WorkflowExecutionTriggerType.User_UserDeleted,
                    ownerAccountId: deleteFromTorroZoAccountId,
                    siteId: deleteFromOSiteId,
                    systemEntityRecordId: result.UserId)
                .InjectParams(result.User, result.Contact, result.Customer)
                .ProcessImmediateWorkflow();
        }
        return result;
    }

    /// <summary>
    /// Ids of zero or less return a completed null task without querying.
    /// </summary>
    public static Task<TorroZoUser> GetUserAsync(long id)
    {
        return id <= 0
            ? Task.FromResult<TorroZoUser>(null)
            : TorroZoUserCommand.GetUserAsync(id);
    }


    /// <summary>
    /// Passes the name and email through unchanged, so callers must supply them already normalized,
    /// whereas ValidateUserAsync uppercases them itself. With both empty it returns null without a
    /// query.
    /// </summary>
    public static Task<TorroZoUser> GetUserAsync(long ownerAccountId,
        string normalizedUserName = null, string normalizedEmail = null, long associatedSiteId = 0)
    {
        return normalizedUserName.IsNotNullOrEmpty() || normalizedEmail.IsNotNullOrEmpty()
            ? TorroZoUserCommand.GetUserByNameAsync(ownerAccountId, normalizedUserName, normalizedEmail)
            : Task.FromResult<TorroZoUser>(null);
    }


    /// <summary>
    /// Updates a user whose id already exists. resetPassword without a manualPassword sends a reset
    /// email and stores no new hash. A manualPassword is hashed, saved with the update and followed
    /// by a password-changed email.
    /// </summary>
    public static async Task<UserActionResult> UpdateUserAsync(TorroZoUser user, long requestedByTorroZoAccountId,
        bool resetPassword = false, string manualPassword = null,
        long requestedBySiteId = 0, long requestedByOperatorUserId = 0,
        bool triggerWorkflow = true)
    {
        var result = new UserActionResult(UserActionResultDescriber.Failed);
        if (!(user?.Id > 0)) return result;
        var existingUser = await GetUserAsync(user.Id);
        // Also covers a null lookup, since null != user.Id, so an unknown id returns the failed
        // result.
        if (existingUser?.Id != user.Id) return result;
        // Stays empty unless a manual password is given. Whether it is still empty later decides
        // whether the password-changed email is sent.
        var hashedPassword = string.Empty;
        if (resetPassword)
        {
            if (manualPassword.IsNullOrEmpty())
            {
                // The reset email is awaited before the update runs and its boolean result is
                // ignored.
                await ResetPasswordAsync(user.Id, requestedBySiteId, requestedByTorroZoAccountId, requestedByOperatorUserId);
            }
            else
            {
                hashedPassword = Crypto.HashPassword(manualPassword);
                OeCore.LogDebug("Manual password detected, converted to hashed password.");
            }
        }

        result = await TorroZoUserCommand.UpdateUserAsync(user, hashedPassword);
        if (result.Result != UserActionResultDescriber.Succeeded) return result;
        // Compares against the copy read before the update. The flag is added before the workflow
        // below, so the user injected there already carries it.
        if (result.User.Status != existingUser.Status)
        {
            // Creates the metadata collection when it is null, so Add has a collection to write
            // to.
            result.User.MetaData ??= [];
            result.User.MetaData.Add("user_status_updated", true);
        }
        if (triggerWorkflow)
        {
            new UserMessageHelper(
                    WorkflowExecutionTriggerType.User_UserUpdated,
                    ownerAccountId: requestedByTorroZoAccountId,
                    operatorUserId: requestedByOperatorUserId,
                    siteId: requestedBySiteId,
                    systemEntityRecordId: result.UserId)
                .InjectParams(result.User, result.Contact, result.Customer)
                .ProcessImmediateWorkflow();
        }
        // True only on the manual-password path, which means a plain reset never triggers the
        // password-changed email.
        if (hashedPassword.IsNotNullOrEmpty())
        {
            SendPasswordChangedEmail(result.UserId, result?.User?.OwnerAccountId ?? 0,
                requestedByOperatorUserId, requestedBySiteId);
        }

        return result;
    }

    #endregion

    public static Task<TorroZoUser> GetUserAsync(UserLogin userLoginInfo)
    {
        // A null login returns a completed null task without querying.
        return userLoginInfo == null
            ? Task.FromResult<TorroZoUser>(null)
            : TorroZoUserCommand.GetUserAsync(userLoginInfo);
    }


    /// <summary>
    /// Mints a stored token under the validation provider with the password-reset purpose and no
    /// expiry, then hands its value to SendPasswordResetEmail. A null token gives a null value, so
    /// that step returns false.
    /// </summary>
    public static async Task<bool> ResetPasswordAsync(long userId, long siteId = 0, long ownerAccountId = 0,
        long operatorUserId = 0)
    {
        var token = await UserTokenManager.GenerateUserTokenAsync(userId, "oe:user:validation",
            TorroZoTokens.User.Purpose.PasswordReset);
        return SendPasswordResetEmail(userId, siteId, token?.Value, ownerAccountId, operatorUserId);
    }

    public static Task<TorroZoUserCollection> GetUsersAsync(int pageIndex,
        int pageSize, long ownerAccountId, long associatedAccountId = 0,
        long associatedCustomerId = 0, long associatedContactId = 0,
        string searchKeyword = null)
    {
        // An owner account id of zero or less yields an empty collection. The paging and filter
        // values go to the command unchanged.
        return ownerAccountId <= 0
            ? Task.FromResult(new TorroZoUserCollection())
            : TorroZoUserCommand.GetUsersAsync
            (
                pageIndex, pageSize, ownerAccountId, associatedAccountId,
                associatedCustomerId, associatedContactId,
                searchKeyword
            );
    }

    /// <summary>
    /// Requires a password plus either a username or an email. Both identifiers are uppercased
    /// before the lookup, so callers may pass them in any case, and the password is passed on as
    /// given.
    /// </summary>
    public static Task<TorroZoUser> ValidateUserAsync(long ownerAccountId, string username,
        string password, string email = null, long associatedSiteId = 0)
    {
        return (username.IsNotNullOrEmpty() ||
                email.IsNotNullOrEmpty()) && password.IsNotNullOrEmpty()
            ? TorroZoUserCommand.GetUserByNameAsync(ownerAccountId, username?.ToUpper(),
                email?.ToUpper(), password)
            : Task.FromResult<TorroZoUser>(null);
    }

    /// <summary>
    /// Stores a hash the caller has already computed, so nothing is hashed here. A successful store
    /// triggers the password-changed email.
    /// </summary>
    public static async Task<bool> SetPasswordHashAsync(long userId, string passwordHash,
        long ownerAccountId = 0, long operatorUserId = 0, long siteId = 0)
    {
        if (userId <= 0) return false;
        var result = await TorroZoUserCommand.SetPasswordHashAsync(userId, passwordHash);
        if (result)
        {
            SendPasswordChangedEmail(userId, ownerAccountId, operatorUserId, siteId);
        }

        return result;
    }

    public static Task<string> GetPasswordHashAsync(long userId)
    {
        // Ids of zero or less return null without querying.
        return userId <= 0
            ? Task.FromResult<string>(null)
            : TorroZoUserCommand.GetPasswordHashAsync(userId);
    }

    public static Task<string> GetSecurityStampAsync(long userId)
    {
        return userId <= 0
            ? Task.FromResult<string>(null)
            : TorroZoUserCommand.GetSecurityStampAsync(userId);
    }

    public static Task SetSecurityStampAsync(long userId, string securityStamp)
    {
        // Ids of zero or less skip the write and complete at once.
        return userId <= 0
            ? Task.CompletedTask
            : TorroZoUserCommand.SetSecurityStampAsync(userId, securityStamp);
    }

    public static Task<TorroZoUser> GetPrimaryAdminUserAsync(long accountId)
    {
        // Account ids of zero or less return null without querying.
        return accountId <= 0
            ? Task.FromResult<TorroZoUser>(null)
            : TorroZoUserCommand.GetPrimaryAdminUserAsync(accountId);
    }

    /// <summary>
    /// Finds the user behind a stored fingerprint token for this account and site. The provider
    /// name must match the one GenerateUserAccessFingerprintAsync builds; for account 5 and site 9,
    /// both build user.fingerprint.5.9.
    /// </summary>
    public static async Task<TorroZoUser> GetUserByFingerprintAsync(long accountId, long siteId, string deviceFingerprint)
    {
        if (accountId <= 0 || siteId <= 0 || deviceFingerprint.IsNullOrEmpty())
            return null;
        var token = await UserTokenManager.GetFingerprintTokenAsync(
            $"user.fingerprint.{accountId}.{siteId}", deviceFingerprint);
        if (token?.UserId > 0)
        {
            // An expiry that fails IsValidSqlDateTime counts as no expiry. A valid expiry at or
            // before the current UTC time rejects the token.
            if (token.ExpiresOnUtc.IsValidSqlDateTime() && token.ExpiresOnUtc <= DateTime.UtcNow)
                return null;
            return await GetUserAsync(token.UserId);
        }

        return null;
    }

    /// <summary>
    /// Stores the device fingerprint as the token value, under the provider name built from the
    /// account and site.
    /// </summary>
    public static async Task<bool> GenerateUserAccessFingerprintAsync(long accountId, long siteId, long userId, string deviceFingerprint, DateTime expiry = default)
    {
        if (accountId <= 0 || siteId <= 0 || userId <= 0 || deviceFingerprint.IsNullOrEmpty())
            return false;
        var name = $"user.fingerprint.{accountId}.{siteId}";
        // When the given expiry fails IsValidSqlDateTime, the token lasts
        // DefaultUserFingerprintExpiryInDays from now, which is one day.
        var token = new UserToken
        {
            Name = "User Device Fingerprint",
            ExpiresOnUtc = expiry.IsValidSqlDateTime()
                ? expiry
                : DateTime.UtcNow.AddDays(DefaultUserFingerprintExpiryInDays),
            Status = EntityStatus.Active,
            Value = deviceFingerprint,
            LoginProvider = name,
            UserId = userId,
            GeneratedOnUtc = DateTime.UtcNow
        };
        var result = await UserTokenManager.CreateUserTokenAsync(token);
        // CreateUserTokenAsync returns null for a past expiry or missing fields, and that becomes
        // false here.
        return result?.Id > 0;
    }

    /// <summary>
    /// Needs a positive site id and a non-empty token as well as a user id. The token reaches the
    /// workflow as passwordResetToken.
    /// </summary>
    public static bool SendPasswordResetEmail(long userId, long siteId, string resetToken,
        long ownerAccountId, long operatorUserId = 0)
    {
        if (userId <= 0 || siteId <= 0 || resetToken.IsNullOrEmpty()) return false;
        new UserMessageHelper(
                WorkflowExecutionTriggerType.User_PasswordResetRequested,
                ownerAccountId: ownerAccountId,
                operatorUserId: operatorUserId,
                siteId: siteId,
                systemEntityRecordId: userId)
            .InjectParams(passwordResetToken: resetToken)
            .ProcessImmediateWorkflow();

        return true;
    }

    /// <summary>
    /// Raises the same password-reset-requested trigger as SendPasswordResetEmail, but marked with
    /// passwordChanged instead of a token. Unlike the reset email, it needs only a positive user
    /// id.
    /// </summary>
    public static bool SendPasswordChangedEmail(long userId, long ownerAccountId = 0,
        long operatorUserId = 0, long siteId = 0)
    {
        if (userId <= 0)
            return false;
        new UserMessageHelper(
                WorkflowExecutionTriggerType.User_PasswordResetRequested,
                ownerAccountId: ownerAccountId,
                operatorUserId: operatorUserId,
                siteId: siteId,
                systemEntityRecordId: userId)
            .InjectParams(passwordChanged: true)
            .ProcessImmediateWorkflow();
        return true;
    }
}
