/*
 * Typed list of product categories, with no members of its own.
 */
namespace TorroZo.Common.Products;

public class ProductCategoryCollection : BaseEntityCollection<ProductCategory>;
