/*
 * Typed list of tier prices, with no members of its own.
 */
namespace TorroZo.Common.Products;

public class TierPriceCollection : BaseEntityCollection<TierPrice>;
