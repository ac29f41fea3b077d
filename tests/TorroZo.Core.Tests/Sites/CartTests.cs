/*
 * Tests shopping cart lines kept under a cart fingerprint. Adding the same product again merges
 * into the existing line. A fixed-price promotion replaces the stored unit price when lines are
 * read. Lines can also be updated, deleted, bound to a user and cleared. The AddAsync helper fixes
 * site, variant, unit and a unit price of 9, so only account, fingerprint, product, quantity and
 * user vary.
 */
using TorroZo.Common.Promotions;
using TorroZo.Common.Sites;
using TorroZo.Core.Sites;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Sites;

public class CartTests
{
    /// <summary>
    /// Each line is stored at unit price 9, so any other price read back comes from a promotion.
    /// </summary>
    private static Task<CartItem> AddAsync(long accountId, string fingerprint, long productId, decimal quantity, long userId = 0) =>
        CartItemManager.AddCartItemAsync(new CartItem
        {
            AccountId = accountId, SiteId = 1, CartFingerprint = fingerprint, UserId = userId, ProductId = productId, ProductVariantId = 2,
            Quantity = quantity, QuantityMeasureUnitId = 1, UnitPrice = 9
        });

    [Fact]
    public async Task DuplicateLinesAreMergedAndFixedPricesApplyWithoutAnAccount()
    {
        var accountId = TestHost.NewId();
        var fingerprint = $"fp{accountId}";
        // The merged line keeps this first id, and 2 + 3 gives quantity 5.
        var first = await AddAsync(accountId, fingerprint, 7, 2);
        await AddAsync(accountId, fingerprint, 7, 3);
        await AddAsync(accountId, fingerprint, 8, 1);
        // The fixed price of 6 applies only to product 7, so product 8 keeps its price of 9.
        await EntityStore.InsertAsync(new PromotionCriterion { AccountId = accountId, PromotionType = PromotionType.ApplyToAProduct,
            DiscountType = DiscountType.AllTimeFixedPrice, AssociatedProductId = 7, Discount = 6 });

        var merged = await CartItemManager.GetCartItemsAsync(0, 0, CartType.ShoppingCart, accountId, cartFingerprint: fingerprint);
        Assert.Equal([(first.Id, 5m, 6m), (merged[1].Id, 1m, 9m)], merged.Select(i => (i.Id, i.Quantity, i.UnitPrice)));
        // Reading with account id 0 still applies the fixed price of 6, giving 6 and 9.
        var priced = await CartItemManager.GetCartItemsAsync(0, 0, CartType.ShoppingCart, 0, cartFingerprint: fingerprint);
        Assert.Equal([6m, 9m], priced.Select(i => i.UnitPrice));
    }

    [Fact]
    public async Task LinesAreUpdatedDeletedClearedAndBoundToTheUser()
    {
        var accountId = TestHost.NewId();
        var fingerprint = $"fp{accountId}";
        // A line without a fingerprint is rejected, and the add returns null.
        Assert.Null(await AddAsync(accountId, null, 7, 1));
        var line = await AddAsync(accountId, fingerprint, 7, 1);
        line.Quantity = 4;
        Assert.Equal(4, (await CartItemManager.UpdateCartItemAsync(line)).Quantity);
        var other = await AddAsync(accountId, fingerprint, 8, 1);
        await AddAsync(accountId, fingerprint, 9, 1);
        var userId = TestHost.NewId();

        Assert.True(await CartItemManager.DeleteCartItemAsync(other.Id));
        // After binding, the user's cart holds products 7 and 9, since 8 was deleted first.
        await CartItemManager.BindCartItemsToUserAsync(accountId, fingerprint, userId);
        Assert.Equal(2, (await CartItemManager.GetCartItemsAsync(0, 0, CartType.ShoppingCart, accountId, userId: userId, cartFingerprint: fingerprint)).Count);
        // This clear takes the line id as a string.
        Assert.True(await CartItemManager.ClearCustomerCartAsync($"{line.Id}"));
        // Clears by account, cart type and user with an empty Guid, leaving nothing for that user.
        Assert.True(await CartItemManager.ClearCartItemsAsync(accountId, CartType.ShoppingCart, userId, null, Guid.Empty));
        Assert.Empty(await CartItemManager.GetCartItemsAsync(0, 0, CartType.ShoppingCart, accountId, userId: userId));
    }
}
