/*
 * Links one user to one role within an account; its collection holds many links.
 */
namespace TorroZo.Common.Accounts;

public class AccountUserRoleAssociation : BaseEntity
{
    public long AccountId { get; set; }
    public long UserId { get; set; }
    public long RoleId { get; set; }
}

public class AccountUserRoleAssociationCollection : BaseEntityCollection<AccountUserRoleAssociation>
{
}
