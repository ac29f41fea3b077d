/*
 * Enumerations for user action outcomes, application client consent types and token kinds. Success
 * is an alias of Succeeded, so both compare equal.
 */
namespace TorroZo.Common.Users;

public enum UserActionResultDescriber
{
    Failed,
    Succeeded,
    Success = Succeeded
}

public enum AppClientConsentType
{
    Explicit,
    External,
    Implicit,
    Systematic
}

public enum AppTokenType
{
    AccessToken,
    AuthorizationCode,
    DeviceCode,
    IdentityToken,
    RefreshToken,
    UserCode
}
