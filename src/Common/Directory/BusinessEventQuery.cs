/*
 * Paged filter for an account's business events by name keywords.
 */
namespace TorroZo.Common.Directory;

public class BusinessEventQuery : BaseQuery
{
    public long OwnerAccountId { get; set; }
    public string NameKeywords { get; set; }
}
