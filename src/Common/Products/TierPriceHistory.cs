/*
 * A past unit price of one tier price, with its change type and timestamp.
 */
namespace TorroZo.Common.Products;

public class TierPriceHistory : BaseEntity
{
    public long TierPriceId { get; set; }
    public decimal UnitPrice { get; set; }
    public TierPriceChangeType ChangeType { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
