/*
 * Holds an application client's credentials, display name and consent type as a stored entity.
 */
namespace TorroZo.Common.Users;

public class AppClient : BaseEntity
{
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public string DisplayName { get; set; }
    public AppClientConsentType ConsentType { get; set; }
}
