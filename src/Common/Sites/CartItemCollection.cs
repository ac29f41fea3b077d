/*
 * A collection of cart items; it adds no members to its base.
 */
namespace TorroZo.Common.Sites;

public class CartItemCollection : BaseEntityCollection<CartItem>;
