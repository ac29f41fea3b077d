/*
 * Opportunity search by owner account, name keywords and optional status.
 */
namespace TorroZo.Common.Sales;

public class OpportunityQuery : BaseQuery
{
    public long OwnerAccountId { get; set; }
    public string NameKeywords { get; set; }
    public EntityStatus? Status { get; set; }
}
