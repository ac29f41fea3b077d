/*
 * Links a user, by UserId, to an external login provider and that provider's key.
 */
namespace TorroZo.Common.Users;

public class UserLogin : BaseEntity
{
    public long UserId { get; set; }
    public string LoginProvider { get; set; }
    public string ProviderKey { get; set; }
}
