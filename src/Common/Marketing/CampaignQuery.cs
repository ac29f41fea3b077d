/*
 * Paged filter for an account's campaigns by name keywords.
 */
namespace TorroZo.Common.Marketing;

public class CampaignQuery : BaseQuery
{
    public long AccountId { get; set; }
    public string NameKeywords { get; set; }
}
