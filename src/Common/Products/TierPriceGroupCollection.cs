/*
 * Typed list of tier price groups, with no members of its own.
 */
namespace TorroZo.Common.Products;

public class TierPriceGroupCollection : BaseEntityCollection<TierPriceGroup>;
