/*
 * Typed list of attribute combinations, with no members of its own.
 */
namespace TorroZo.Common.Products;

public class ProductAttributeCombinationCollection : BaseEntityCollection<ProductAttributeCombination>;
