/*
 * Typed list of product reviews, with no members of its own.
 */
namespace TorroZo.Common.Products;

public class ProductReviewCollection : BaseEntityCollection<ProductReview>;
