/*
 * Tells how a tier price change came about; TierPriceHistory records it.
 */
namespace TorroZo.Common.Products;

public enum TierPriceChangeType
{
    Internal = 0,
    External = 1
}
