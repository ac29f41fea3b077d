/*
 * Typed list of products, with no members of its own.
 */
namespace TorroZo.Common.Products;

public class ProductCollection : BaseEntityCollection<Product>;
