/*
 * Enums for kinds of site content, kinds of content version and kinds of cart; in each one the
 * first member is 0, so it is the default value.
 */
namespace TorroZo.Common.Sites;

public enum OSiteContentType
{
    NotDefined = 0,
    Theme = 1,
    Page = 2,
    Post = 3,
    Group = 4,
    PostCategory = 5,
    ProductCategory = 6,
    Product = 7,
    NewsPage = 8,
    Forum = 9,
    Promotion = 10,
    PromotionCoupon = 11,
    File = 12
}

public enum OSiteContentVersionType
{
    General = 0
}

public enum CartType
{
    ShoppingCart = 0,
    Wishlist = 1
}
