/*
 * A role an account defines by name, with its typed collection.
 */
namespace TorroZo.Common.Accounts;

public class AccountCustomRole : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
}

public class AccountCustomRoleCollection : BaseEntityCollection<AccountCustomRole>
{
}
