/*
 * A stored grant for an application client, linked by AppClientId. Scopes starts as an empty list
 * rather than null.
 */
namespace TorroZo.Common.Users;

public class AppAuthorization : BaseEntity
{
    public long AppClientId { get; set; }
    public string Subject { get; set; }
    public string AuthorizationStatus { get; set; }
    public string AuthorizationType { get; set; }
    public List<string> Scopes { get; set; } = new();
    public DateTime CreatedOnUtc { get; set; }
}
