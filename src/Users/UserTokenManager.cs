/*
 * Checks user-token requests before passing them to UserTokenCommand. When a user id, provider,
 * name or value is missing, it returns null or a completed task instead. Every path that creates a
 * token funnels through CreateUserTokenAsync, which also refuses a token whose expiry is a valid
 * SQL date already past, so AddTokenAsync and GenerateUserTokenAsync follow that rule too.
 */
using System;
using System.Threading.Tasks;
using TorroZo.Common.Users;
using TorroZo.Data.Users;

namespace TorroZo.Core.Users;

public class UserTokenManager
{
    /// <summary>
    /// The created token is discarded, so callers learn only that the call completed. Invalid input
    /// is skipped without any signal.
    /// </summary>
    public static Task AddTokenAsync(long userId, string loginProvider, string name, string value,
        DateTime expiresOnUtc = default)
    {
        return userId > 0 && loginProvider.IsNotNullOrEmpty() && name.IsNotNullOrEmpty() && value.IsNotNullOrEmpty()
            ? CreateUserTokenAsync(new UserToken
            {
                Name = name, Status = EntityStatus.Active, Value = value,
                LoginProvider = loginProvider, UserId = userId, ExpiresOnUtc = expiresOnUtc,
                GeneratedOnUtc = DateTime.UtcNow
            })
            : Task.CompletedTask;
    }

    public static Task RemoveTokenAsync(long userId, string loginProvider, string name)
    {
        return userId > 0 && loginProvider.IsNotNullOrEmpty() && name.IsNotNullOrEmpty()
            ? UserTokenCommand.RemoveTokenAsync(userId, loginProvider, name)
            : Task.CompletedTask;
    }

    public static Task<string> GetTokenAsync(long userId, string loginProvider, string name)
    {
        return userId > 0 && loginProvider.IsNotNullOrEmpty() && name.IsNotNullOrEmpty()
            ? UserTokenCommand.GetUserTokenAsync(userId, loginProvider, name)
            : Task.FromResult<string>(null);
    }

    /// <summary>
    /// Refuses an expiry that is already past before building anything. The token value comes from
    /// StringUtils.GenerateRandomId. With storeInDb false the unsaved token is returned and nothing
    /// is written.
    /// </summary>
    public static Task<UserToken> GenerateUserTokenAsync(long userId, string loginProvider, string name,
        DateTime expiresOnUtc = default, bool storeInDb = true)
    {
        if (loginProvider.IsNullOrEmpty() || userId <= 0 || name.IsNullOrEmpty() ||
            (expiresOnUtc.IsValidSqlDateTime() && expiresOnUtc <= DateTime.UtcNow))
            return Task.FromResult<UserToken>(null);
        var token = new UserToken
        {
            UserId = userId, LoginProvider = loginProvider,
            GeneratedOnUtc = DateTime.UtcNow,
            ExpiresOnUtc = expiresOnUtc,
            Value = StringUtils.GenerateRandomId(),
            Name = name, Status = EntityStatus.Active
        };
        return storeInDb ? CreateUserTokenAsync(token) : Task.FromResult(token);
    }

    public static Task<UserToken> CreateUserTokenAsync(UserToken token)
    {
        // A token whose expiry fails IsValidSqlDateTime is treated as non-expiring and accepted.
        return token?.UserId > 0 && token.LoginProvider.IsNotNullOrEmpty() && token.Name.IsNotNullOrEmpty() &&
               (!DateTimeUtils.IsValidSqlDateTime(token.ExpiresOnUtc) || token.ExpiresOnUtc > DateTime.UtcNow)
            ? UserTokenCommand.CreateUserTokenAsync(token)
            : Task.FromResult<UserToken>(null);
    }

    public static Task<UserToken> GetFingerprintTokenAsync(string provider, string deviceFingerprint)
    {
        return provider.IsNotNullOrEmpty() && deviceFingerprint.IsNotNullOrEmpty()
            ? UserTokenCommand.GetFingerprintTokenAsync(provider, deviceFingerprint)
            : Task.FromResult<UserToken>(null);
    }

    public static Task<UserToken> UpdateUserTokenAsync(UserToken userToken)
    {
        // Also requires a positive token Id, so a token that was never created cannot pass through
        // here.
        return userToken?.Id > 0 && userToken.UserId > 0 && userToken.LoginProvider.IsNotNullOrEmpty()
            ? UserTokenCommand.UpdateUserTokenAsync(userToken)
            : Task.FromResult<UserToken>(null);
    }
}
