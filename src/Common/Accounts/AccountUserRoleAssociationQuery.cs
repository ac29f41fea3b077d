/*
 * Paged filter of user-role links by account, user or role.
 */
namespace TorroZo.Common.Accounts;

public class AccountUserRoleAssociationQuery : BaseQuery
{
    public long AccountId { get; set; }
    public long UserId { get; set; }
    public long RoleId { get; set; }
}
