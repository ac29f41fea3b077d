/*
 * A named opportunity belonging to an owner account.
 */
namespace TorroZo.Common.Sales;

public class Opportunity : BaseEntity
{
    public long OwnerAccountId { get; set; }
    public string Name { get; set; }
}
