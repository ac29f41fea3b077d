/*
 * Paged filter for an account's custom roles by name keywords.
 */
namespace TorroZo.Common.Accounts;

public class AccountCustomRoleQuery : BaseQuery
{
    public long AccountId { get; set; }
    public string NameKeywords { get; set; }
}
