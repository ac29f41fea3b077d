/*
 * Keeps product attribute combinations, each with its own list of attribute value ids. Create and
 * update take that list as a separate argument and write it onto the entity. Single values are
 * added or removed in place through EntityStore.ChangeAsync. RegenerateCombinationsAsync
 * reconciles a product's stored combinations with a wanted set by comparing
 * CombinationValueChecksum.
 */
using TorroZo.Common.Products;

namespace TorroZo.Data.Products;

/// <summary>Attribute combinations; each keeps the ids of the attribute values it is made of.</summary>
public static class ProductAttributeCombinationCommand
{
    /// <summary>
    /// combinationValueIds matches combinations that contain all the given ids, so [4,7] finds one
    /// made of [4,7,9]; an empty array matches every combination. The SKU test is exact but
    /// case-insensitive.
    /// </summary>
    public static async Task<ProductAttributeCombinationCollection> GetCombinationsAsync(int pageIndex, int pageSize, long productId, string barcodeOrSku,
        EntityStatus? status, long[] combinationValueIds) =>
        (await EntityStore.ListAsync<ProductAttributeCombination>(c => (productId <= 0 || c.ProductId == productId) &&
            (barcodeOrSku.IsNullOrEmpty() || string.Equals(c.CombinationSku, barcodeOrSku, StringComparison.OrdinalIgnoreCase)) &&
            (status == null || c.Status == status) && (combinationValueIds == null || combinationValueIds.All(c.AttributeValueIds.Contains))))
        .Page<ProductAttributeCombination, ProductAttributeCombinationCollection>(pageIndex, pageSize);

    public static Task<ProductAttributeCombination> GetCombinationAsync(long id) => EntityStore.GetAsync<ProductAttributeCombination>(id);

    public static Task<ProductAttributeCombination> CreateCombinationAsync(ProductAttributeCombination combination, long[] valueIds)
    {
        // Id is reset so the insert always creates a new record, even when given a copy of a
        // stored one.
        combination.Id = 0;
        // A null valueIds becomes an empty list, so later Contains and Add calls on the list work.
        combination.AttributeValueIds = valueIds?.ToList() ?? [];
        if (combination.CreatedOnUtc == default) combination.CreatedOnUtc = DateTime.UtcNow;
        return EntityStore.InsertAsync(combination);
    }

    public static async Task<ProductAttributeCombination> UpdateCombinationAsync(ProductAttributeCombination combination, long[] valueIds)
    {
        var stored = await GetCombinationAsync(combination.Id);
        if (stored == null) return null;
        // A null valueIds keeps the stored list, while an empty array clears it.
        combination.AttributeValueIds = valueIds?.ToList() ?? stored.AttributeValueIds;
        return await EntityStore.UpdateAsync(combination);
    }

    public static Task<ProductAttributeCombination> ChangeCombinationStatusAsync(long id, EntityStatus status) => EntityStore.ChangeAsync<ProductAttributeCombination>(id, c => c.Status = status);
    public static Task<bool> DeleteCombinationAsync(long id) => EntityStore.DeleteAsync<ProductAttributeCombination>(id);

    public static async Task<bool> AddCombinationAttributeValueAsync(long id, long valueId) =>
        await EntityStore.ChangeAsync<ProductAttributeCombination>(id, c =>
        {
            // Adding an id that is already present changes nothing, so this path adds no
            // duplicates.
            if (!c.AttributeValueIds.Contains(valueId)) c.AttributeValueIds.Add(valueId);
        }) != null;

    /// <summary>
    /// The result only reflects whether ChangeAsync returned a record; the Remove result is
    /// discarded, so an absent valueId still gives true.
    /// </summary>
    public static async Task<bool> DeleteCombinationAttributeValueAsync(long id, long valueId) =>
        await EntityStore.ChangeAsync<ProductAttributeCombination>(id, c => c.AttributeValueIds.Remove(valueId)) != null;

    /// <summary>Makes the product's combinations the given set, one a checksum: those already stored (same checksum) stay, the others go.</summary>
    public static async Task<ProductAttributeCombinationCollection> RegenerateCombinationsAsync(long productId,
        Dictionary<ProductAttributeCombination, long[]> combinations)
    {
        var stored = await EntityStore.ListAsync<ProductAttributeCombination>(c => c.ProductId == productId);
        var checksums = combinations.Keys.Select(c => c.CombinationValueChecksum).ToHashSet();
        // Stored combinations with unwanted checksums are deleted first. With stored A, B and
        // wanted B, C, A is deleted, B stays untouched and only C is inserted.
        await EntityStore.DeleteManyAsync<ProductAttributeCombination>(stored.Where(c => !checksums.Contains(c.CombinationValueChecksum)).Select(c => c.Id));
        // Of several wanted entries sharing a checksum, DistinctBy keeps the first, so each
        // checksum is inserted once.
        foreach (var (combination, ids) in combinations.Where(c => stored.All(s => s.CombinationValueChecksum != c.Key.CombinationValueChecksum)).DistinctBy(c => c.Key.CombinationValueChecksum))
            await CreateCombinationAsync(combination, ids);
        // With null filters, the listing returns the product's combinations of every status.
        return await GetCombinationsAsync(0, 0, productId, null, null, null);
    }
}
