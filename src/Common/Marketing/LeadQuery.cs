/*
 * Paged filter for an account's leads by name keywords.
 */
namespace TorroZo.Common.Marketing;

public class LeadQuery : BaseQuery
{
    public long OwnerAccountId { get; set; }
    public string NameKeywords { get; set; }
}
