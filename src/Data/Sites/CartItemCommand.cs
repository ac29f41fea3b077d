/*
 * Stores cart lines and finds them by owner: a signed-in user's id or, for anonymous carts, a
 * fingerprint and/or a cookie id. The lookup and ClearCartItemsAsync share the OwnedBy rule for
 * this. BindCartItemsToUserAsync hands anonymous lines that carry a fingerprint to a user.
 */
using TorroZo.Common.Sites;

namespace TorroZo.Data.Sites;

public static class CartItemCommand
{
    /// <summary>The owner's lines: the user's, else the fingerprint's and/or cookie's.</summary>
    private static bool OwnedBy(CartItem i, long userId, string fingerprint, Guid cookieId) => userId > 0
        ? i.UserId == userId
        : (fingerprint.IsNotNullOrEmpty() || cookieId != Guid.Empty) && i.UserId <= 0 &&
          (fingerprint.IsNullOrEmpty() || i.CartFingerprint == fingerprint) && (cookieId == Guid.Empty || i.CookieId == cookieId);

    /// <summary>
    /// With userId 0, an empty fingerprint and Guid.Empty, OwnedBy is false for every line and the
    /// result is empty. For attributeValues, each given key must map to the same value on the line.
    /// An empty dictionary matches every line.
    /// </summary>
    public static async Task<CartItemCollection> GetCartItemsAsync(int pageIndex, int pageSize, CartType cartType, long accountId, long siteId,
        long userId, string cartFingerprint, Guid cookieId, long productId, long variantId, Dictionary<long, string> attributeValues) =>
        (await EntityStore.ListAsync<CartItem>(i => i.CartType == cartType && OwnedBy(i, userId, cartFingerprint, cookieId) &&
            (accountId <= 0 || i.AccountId == accountId) && (siteId <= 0 || i.SiteId == siteId) &&
            (productId <= 0 || i.ProductId == productId) && (variantId <= 0 || i.ProductVariantId == variantId) &&
            (attributeValues == null || attributeValues.All(a => i.AttributeValues?.GetValueOrDefault(a.Key) == a.Value))))
        .Page<CartItem, CartItemCollection>(pageIndex, pageSize);

    public static Task<CartItem> AddNewItemAsync(CartItem item) => EntityStore.InsertAsync(item);
    public static Task<CartItem> UpdateCartItemAsync(CartItem item) => EntityStore.UpdateAsync(item);
    public static Task<bool> DeleteCartItemAsync(long itemId) => EntityStore.DeleteAsync<CartItem>(itemId);

    /// <summary>
    /// Returns true only when at least one id was deleted, so an empty list gives false.
    /// </summary>
    public static async Task<bool> ClearCustomerCartAsync(List<long> itemIds) => await EntityStore.DeleteManyAsync<CartItem>(itemIds) > 0;

    /// <summary>
    /// Without a user, fingerprint or cookie nothing matches and nothing is deleted. The result is
    /// still true, because a count of zero passes &gt;= 0.
    /// </summary>
    public static async Task<bool> ClearCartItemsAsync(long accountId, CartType cartType, long currentUserId, string fingerprint, Guid localCartId) =>
        await EntityStore.DeleteManyAsync<CartItem>((await EntityStore.ListAsync<CartItem>(i => i.AccountId == accountId && i.CartType == cartType &&
            OwnedBy(i, currentUserId, fingerprint, localCartId))).Select(i => i.Id)) >= 0;

    /// <summary>Moves the fingerprint's lines (of the account and site, when given) to the user.</summary>
    public static async Task BindCartItemsToUserAsync(long accountId, string deviceFingerprint, long userId, long siteId)
    {
        // Only lines without a user are taken. The fingerprint is compared exactly, so a null
        // fingerprint matches anonymous lines whose fingerprint is also null.
        foreach (var item in await EntityStore.ListAsync<CartItem>(i => i.UserId <= 0 && i.CartFingerprint == deviceFingerprint &&
                     (accountId <= 0 || i.AccountId == accountId) && (siteId <= 0 || i.SiteId == siteId)))
        {
            item.UserId = userId;
            // Each line is saved on its own. If a save fails partway through, the lines saved
            // before it are already bound to the user.
            await EntityStore.UpdateAsync(item);
        }
    }
}
