/*
 * A marketing campaign of an account and type, listing the contacts, customers, leads and targets
 * it covers; each list starts empty.
 */
namespace TorroZo.Common.Marketing;

public class Campaign : BaseEntity
{
    public long AccountId { get; set; }
    public long CampaignTypeId { get; set; }
    public string Name { get; set; }
    public List<long> ContactIds { get; set; } = new();
    public List<long> CustomerIds { get; set; } = new();
    public List<long> LeadIds { get; set; } = new();
    public List<long> TargetIds { get; set; } = new();
}

public class CampaignCollection : BaseEntityCollection<Campaign>
{
}
