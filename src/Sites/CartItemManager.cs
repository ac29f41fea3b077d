/*
 * Loads, merges, prices and changes shopping cart items by checking inputs and then handing the
 * work to CartItemCommand. GetCartItemsAsync fetches a page of items and folds rows that share a
 * product and variant into one row, saving the change through DeleteCartItemAsync and
 * UpdateCartItemAsync. It then sets a fixed unit price from the account's all-time fixed-price
 * product promotions. The add, update, delete, clear and bind methods call the command layer only
 * when their guard passes; otherwise they return null, false or a completed task without calling
 * it.
 */
using TorroZo.Common.Promotions;
using TorroZo.Common.Sites;
using TorroZo.Core.Promotions;
using TorroZo.Data.Sites;
using TorroZo.Extensions;

namespace TorroZo.Core.Sites;

public class CartItemManager
{
	public static async Task<CartItemCollection> GetCartItemsAsync(
		int pageIndex,
		int pageSize,
		CartType cartType,
		long accountId,
		long siteId = 0,
		long userId = 0,
		string cartFingerprint = null,
		Guid cookieId = new(),
		long productId = 0,
		long variantId = 0,
		Dictionary<long, string> attributeValues = null,
		bool skipCache = false)
	{
		// A signed-in user takes priority, so the anonymous fingerprint and cookie keys are
		// cleared and never sent with a user id.
		if(userId > 0)
		{
			cartFingerprint = null;
			cookieId = Guid.Empty;
		}
		var items = await CartItemCommand.GetCartItemsAsync(pageIndex,
			pageSize,
			cartType,
			accountId,
			siteId,
			userId,
			cartFingerprint,
			cookieId,
			productId,
			variantId,
			attributeValues);
		if (items?.Count > 0)
		{
			// if the cart is found with same items, check cart for cart item with duplicate product and merge them.
			var updatedItems = new List<CartItem>();
			foreach (var item in items)
			{
				// Example: rows A (quantity 2) and B (quantity 3) with the same product and
				// variant leave A at 5, delete B and save A.
				var existingItem = updatedItems.FirstOrDefault(x =>
					x.ProductId == item.ProductId && x.ProductVariantId == item.ProductVariantId);
				// An earlier row with a non-positive Id is not merged, so the current row is kept
				// as a separate item.
				if (existingItem?.Id > 0)
				{
					existingItem.Quantity += item.Quantity;
					await DeleteCartItemAsync(item.Id);
					await UpdateCartItemAsync(existingItem);
				}
				else
				{
					updatedItems.Add(item);
				}
			}

			items = new CartItemCollection();
			items.AddRange(updatedItems);
			
			var promotionCriteria = new PromotionCriterionCollection();
			// Promotion criteria are loaded for the account passed, or when none is passed, for
			// the account of the first merged item.
			if (accountId <= 0)
			{
				// This is reached only when items is not empty, so the first element exists.
				accountId = items.FirstOrDefault()!.AccountId;
			}
			promotionCriteria =
				await PromotionCriterionManager.GetPromotionCriteriaByAccountAsync(accountId,
					false);

			if (promotionCriteria != null)
			{
				// Per-item filtering runs only if at least one criterion is an all-time fixed
				// price.
				if (promotionCriteria.Count(item => item.DiscountType == DiscountType.AllTimeFixedPrice) > 0)
				{
					foreach (var item in items)
					{
						// If any promotion is set, calculate discount 
						var itemCriteria = promotionCriteria.Where(c =>
						{
							// A zero product or variant on a criterion matches any item.
							if (c.AssociatedProductId == 0 ||
							    c.AssociatedProductId == item.ProductId)
							{
								if (c.AssociatedProductVariantId == 0 ||
								    c.AssociatedProductVariantId == item.ProductVariantId)
								{
									if (c.PromotionType == PromotionType.ApplyToAProduct)
									{
										return c.DiscountType == DiscountType.AllTimeFixedPrice;
									}
								}
							}

							return false;
						});
						if (itemCriteria != null && itemCriteria.Count() > 0)
						{
							// If several criteria match, the highest Discount wins: values 10 and
							// 12 set UnitPrice to 12.
							item.UnitPrice = itemCriteria.Max(o => o.Discount);
						}
					}
				}
			}

		}

		return items;
	}


	public static Task<CartItem> AddCartItemAsync(CartItem item)
	{
		// The item needs an owner: a user, a cookie id or a fingerprint.
		if (item?.UserId > 0 || (GuidUtils.IsNotNullOrEmpty(item?.CookieId) || item?.CartFingerprint.IsNotNullOrEmpty() == true))
		{
			if (item?.SiteId > 0 || item?.AccountId > 0)
			{
				if (item?.ProductId > 0 && item?.Quantity > 0 && item?.QuantityMeasureUnitId > 0)
				{
					return CartItemCommand.AddNewItemAsync(item);
				}
			}
		}
		return Task.FromResult<CartItem>(null);
	}

	public static Task<CartItem> UpdateCartItemAsync(CartItem item)
	{
		if (item?.UserId > 0 || (GuidUtils.IsNotNullOrEmpty(item?.CookieId) || item?.CartFingerprint.IsNotNullOrEmpty() == true))
		{
			if (item?.SiteId > 0 || item?.AccountId > 0)
			{
				// The update also requires an existing Id.
				if (item?.ProductId > 0 && item?.Quantity > 0 && item.QuantityMeasureUnitId > 0 && item?.Id > 0)
				{
					return CartItemCommand.UpdateCartItemAsync(item);
				}
			}
		}
		return Task.FromResult<CartItem>(null);
	}

	public static Task<bool> DeleteCartItemAsync(long itemId)
	{
		if (itemId > 0)
		{
			return CartItemCommand.DeleteCartItemAsync(itemId);
		}

		return Task.FromResult(false);
	}
	public static Task<bool> ClearCustomerCartAsync(string itemIds)
	{
		if (!string.IsNullOrEmpty(itemIds))
		{
			// The input "4,7" becomes [4, 7]. A non-numeric entry makes Convert.ToInt64 throw.
			return CartItemCommand.ClearCustomerCartAsync(itemIds.Split(',').Select(id => Convert.ToInt64(id)).ToList());
		}
		return Task.FromResult(false);
	}
	
	public static Task<bool> ClearCartItemsAsync(long accountId, CartType cartType, long currentUserId,
		string clientFingerprint, Guid localCartId)
	{
		if (accountId > 0 && ((currentUserId > 0) || clientFingerprint.IsNotNullOrEmpty() ||
		    GuidUtils.IsNotNullOrEmpty(localCartId)))
		{
			return CartItemCommand.ClearCartItemsAsync(accountId, cartType, currentUserId, 
				clientFingerprint, localCartId);
		}
		return Task.FromResult(false);
	}
	
	public static Task BindCartItemsToUserAsync(long accountId, string deviceFingerprint, long identityUserId, long siteId = 0)
	{
		if (deviceFingerprint.IsNotNullOrEmpty() && identityUserId > 0)
		{
			return CartItemCommand.BindCartItemsToUserAsync(accountId, deviceFingerprint, identityUserId, siteId);
		}
		return Task.CompletedTask;
	}
}
