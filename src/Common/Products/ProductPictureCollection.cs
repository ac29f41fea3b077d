/*
 * Typed list of product pictures, with no members of its own.
 */
namespace TorroZo.Common.Products;

public class ProductPictureCollection : BaseEntityCollection<ProductPicture>;
