namespace TorroZo.Common.Security;

/// <summary>Names of the purposes user tokens are issued for.</summary>
public static class TorroZoTokens
{
    public static class User
    {
        public static class Purpose
        {
            /// <summary>The purpose of a token that verifies the e-mail address; it changes with the address.</summary>
            public static string EmailActivation(string email) => $"email-activation:{email?.Trim().ToUpperInvariant()}";
            /// <summary>The purpose of a token that lets the user set a new password.</summary>
            public const string PasswordReset = "password-reset";
        }
    }
}
