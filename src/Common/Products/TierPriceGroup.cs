/*
 * A named price group belonging to an account.
 */
namespace TorroZo.Common.Products;

public class TierPriceGroup : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
}
