using TorroZo.Common.Entities;

namespace TorroZo.Common.Sites;

public static class SiteSettingsExtensions
{
    /// <summary>The site setting "UserRegistrationType" (field alias); the enum's default when unset.</summary>
    public static SiteUserRegistrationType UserRegistrationType(this EntityFieldValueCollection settings) =>
        Enum.TryParse<SiteUserRegistrationType>(settings?.FirstOrDefault(v =>
            string.Equals(v.EntityFieldAlias, nameof(UserRegistrationType), StringComparison.OrdinalIgnoreCase))?.Value, true, out var type)
            ? type
            : default;
}
