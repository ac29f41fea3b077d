/*
 * Paged filter for targets by account, assigned user and name keywords.
 */
namespace TorroZo.Common.Marketing;

public class TargetQuery : BaseQuery
{
    public long OwnerAccountId { get; set; }
    public long AssignedToUserId { get; set; }
    public string NameKeywords { get; set; }
}
