/*
 * A stored claim, a type and value pair, attached to a user by UserId.
 */
namespace TorroZo.Common.Users;

public class UserClaim : BaseEntity
{
    public long UserId { get; set; }
    public string ClaimType { get; set; }
    public string ClaimValue { get; set; }
}
