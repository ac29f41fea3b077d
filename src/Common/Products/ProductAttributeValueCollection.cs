/*
 * Typed list of product attribute values, with no members of its own.
 */
namespace TorroZo.Common.Products;

public class ProductAttributeValueCollection : BaseEntityCollection<ProductAttributeValue>;
