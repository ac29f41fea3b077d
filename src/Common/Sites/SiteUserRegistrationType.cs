namespace TorroZo.Common.Sites;

/// <summary>How a site verifies the users who register on it.</summary>
public enum SiteUserRegistrationType
{
    EmailActivation,
    NoVerification,
    ManualApproval
}
