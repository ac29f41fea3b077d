/*
 * A named token value for each user and login provider, with its generation and expiry times kept
 * in UTC.
 */
namespace TorroZo.Common.Users;

public class UserToken : BaseEntity
{
    public long UserId { get; set; }
    public string LoginProvider { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
    public DateTime ExpiresOnUtc { get; set; }
    public DateTime GeneratedOnUtc { get; set; }
}
