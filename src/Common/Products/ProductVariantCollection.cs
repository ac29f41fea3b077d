/*
 * Typed list of product variants, with no members of its own.
 */
namespace TorroZo.Common.Products;

public class ProductVariantCollection : BaseEntityCollection<ProductVariant>;
