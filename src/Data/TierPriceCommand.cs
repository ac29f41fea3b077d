/*
 * Reads and writes tier prices, which are unit prices of a product or variant for a range of order
 * quantities. The search filters one product's rows, zeroes cost prices unless asked for them, and
 * sorts by variant and then minimum quantity before paging. The match returns the Active tier with
 * the largest minimum that fits: with open-ended tiers starting at 1 and at 10, quantity 12 fits
 * both and gets the 10 tier. Create always stores a new row, and update works against the stored
 * row, keeping earlier unit prices as TierPriceHistory rows.
 */
using TorroZo.Common.Products;

namespace TorroZo.Data;

/// <summary>Tier prices of products and variants; updates keep a history of the earlier unit prices.</summary>
public static class TierPriceCommand
{
    /// <summary>variantId 0 gives the product's rows and all its variants' rows.</summary>
    public static async Task<TierPriceCollection> GetTierPricesAsync(int pageIndex, int pageSize, long productId, int minOrderQuantity, int maxOrderQuantity,
        decimal? minUnitPrice, decimal? maxUnitPrice, long measureUnitId, long variantId, bool? isDefaultPrice, long tierPriceGroupId, long currencyId,
        EntityStatus? status, bool? includeCostPrice, bool? showOnlyCostPrice) =>
        (await EntityStore.ListAsync<TierPrice>(p => p.ProductId == productId && (minOrderQuantity <= 0 || p.MinOrderQuantity >= minOrderQuantity) &&
            (maxOrderQuantity <= 0 || p.MaxOrderQuantity <= maxOrderQuantity) && (minUnitPrice == null || p.UnitPrice >= minUnitPrice) &&
            (maxUnitPrice == null || p.UnitPrice <= maxUnitPrice) && (measureUnitId <= 0 || p.MeasureUnitId == measureUnitId) &&
            (variantId <= 0 || p.ProductVariantId == variantId) && (isDefaultPrice == null || p.IsDefaultPrice == isDefaultPrice) &&
            (tierPriceGroupId <= 0 || p.TierPriceGroupId == tierPriceGroupId) && (currencyId <= 0 || p.CurrencyId == currencyId) &&
            (status == null || p.Status == status) && (showOnlyCostPrice != true || p.CostPrice > 0)))
        .Select(p =>
        {
            // The cost is set to 0 on the returned rows unless either flag is true.
            // showOnlyCostPrice both keeps only rows with a cost and shows that cost.
            if (includeCostPrice != true && showOnlyCostPrice != true) p.CostPrice = 0;
            return p;
        })
        .OrderBy(p => p.ProductVariantId).ThenBy(p => p.MinOrderQuantity).Page<TierPrice, TierPriceCollection>(pageIndex, pageSize);

    /// <summary>The Active tier whose quantity range holds the quantity (a MaxOrderQuantity of 0 is open).</summary>
    public static async Task<TierPrice> GetMatchedTierPriceAsync(long productId, int quantity, long productVariantId, long tierPriceGroupId) =>
        (await EntityStore.ListAsync<TierPrice>(p => p.ProductId == productId && p.ProductVariantId == productVariantId &&
            p.TierPriceGroupId == tierPriceGroupId && p.Status == EntityStatus.Active && p.MinOrderQuantity <= quantity &&
            (p.MaxOrderQuantity <= 0 || p.MaxOrderQuantity >= quantity)))
        .OrderByDescending(p => p.MinOrderQuantity).FirstOrDefault();

    public static Task<TierPrice> CreateTierPriceAsync(TierPrice tierPrice, bool updateStatus)
    {
        // Id is reset so the store inserts a new row even when a stored tier is passed in.
        tierPrice.Id = 0;
        // The given status is kept only when updateStatus is set and the status is not Undefined;
        // every other case stores Active.
        if (!updateStatus || tierPrice.Status == EntityStatus.Undefined) tierPrice.Status = EntityStatus.Active;
        // Both timestamps get the same instant.
        tierPrice.CreatedOnUtc = tierPrice.UpdatedOnUtc = DateTime.UtcNow;
        return EntityStore.InsertAsync(tierPrice);
    }

    public static async Task<TierPrice> UpdateTierPriceAsync(TierPrice tierPrice, bool updateTimeStamp, bool updateStatus, bool createPriceHistory,
        TierPriceChangeType changeType)
    {
        // The stored row supplies the old status and old price. An unknown id returns null and
        // writes nothing.
        var stored = await GetTierPriceAsync(tierPrice.Id);
        if (stored == null) return null;
        // Without updateStatus, the caller's status is replaced by the stored one.
        if (!updateStatus) tierPrice.Status = stored.Status;
        // Without updateTimeStamp, the passed UpdatedOnUtc is stored unchanged.
        if (updateTimeStamp) tierPrice.UpdatedOnUtc = DateTime.UtcNow;
        // History keeps the price from before the change: going from 10 to 12 records 10 with the
        // change type, and an unchanged price records nothing.
        if (createPriceHistory && stored.UnitPrice != tierPrice.UnitPrice)
            await EntityStore.InsertAsync(new TierPriceHistory
                { TierPriceId = stored.Id, UnitPrice = stored.UnitPrice, ChangeType = changeType, CreatedOnUtc = DateTime.UtcNow });
        return await EntityStore.UpdateAsync(tierPrice);
    }

    public static Task<bool> DeleteTierPriceAsync(long id) => EntityStore.DeleteAsync<TierPrice>(id);
    public static Task<TierPrice> GetTierPriceAsync(long id) => EntityStore.GetAsync<TierPrice>(id);
}
