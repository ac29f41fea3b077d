/*
 * Stores product variants and the attribute value ids each one carries. Lists can be narrowed by
 * product, by account (through the account's product ids), by exact SKU or barcode and by status.
 * A single variant is read with a tier price of a price group. RegenerateVariantsAsync deletes and
 * inserts variants in one pass. GetProductAttributeValuesAsync turns the product's
 * EntityFieldValue records into ProductAttributeValue rows tagged with the variant using each
 * value.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Products;

namespace TorroZo.Data.Products;

/// <summary>Variants; each keeps the ids of the attribute values (EntityFieldValue ids) it is made of.</summary>
public static class ProductVariantCommand
{
    public static async Task<ProductVariantCollection> GetVariantsAsync(ProductVariantQuery query)
    {
        // Account scoping applies only when no product id is given; the account's product ids are
        // read first so variants can be matched by ProductId.
        var accountProducts = query.ProductId <= 0 && query.AccountId > 0
            ? (await EntityStore.ListAsync<Product>(p => p.AccountId == query.AccountId)).Select(p => p.Id).ToHashSet()
            : null;
        // Null or empty Statuses hides Deleted variants; a non-empty array is matched exactly, so
        // Deleted ones show only when that status is listed.
        return (await EntityStore.ListAsync<ProductVariant>(v => (query.ProductId <= 0 || v.ProductId == query.ProductId) &&
                (accountProducts == null || accountProducts.Contains(v.ProductId)) &&
                (query.BarcodeOrSku.IsNullOrEmpty() || string.Equals(v.Sku, query.BarcodeOrSku, StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(v.Barcode, query.BarcodeOrSku, StringComparison.OrdinalIgnoreCase)) &&
                (query.Statuses == null || query.Statuses.Length == 0 ? v.Status != EntityStatus.Deleted : query.Statuses.Contains(v.Status))))
            .Page<ProductVariant, ProductVariantCollection>(query.PageIndex, query.PageSize);
    }

    /// <summary>The variant with its default price of the price group (0 = the default prices).</summary>
    public static async Task<ProductVariant> GetVariantAsync(long variantId, long priceGroupId)
    {
        var variant = await EntityStore.GetAsync<ProductVariant>(variantId);
        if (variant == null) return null;
        // Among the group's Active prices for this variant, a default one is preferred; with none,
        // the stored CurrentUnitPrice stays.
        variant.CurrentUnitPrice = (await EntityStore.ListAsync<TierPrice>(p => p.ProductVariantId == variantId && p.TierPriceGroupId == priceGroupId &&
            p.Status == EntityStatus.Active)).OrderByDescending(p => p.IsDefaultPrice).FirstOrDefault() ?? variant.CurrentUnitPrice;
        return variant;
    }

    public static Task<ProductVariant> CreateVariantAsync(ProductVariant variant, long[] attributeValueIds)
    {
        // Id is reset so the insert always creates a new record.
        variant.Id = 0;
        // A null list becomes empty, so later Contains and Add calls work.
        variant.AttributeValueIds = attributeValueIds?.ToList() ?? [];
        if (variant.CreatedOnUtc == default) variant.CreatedOnUtc = DateTime.UtcNow;
        return EntityStore.InsertAsync(variant);
    }

    public static async Task<ProductVariant> UpdateVariantAsync(ProductVariant variant, long[] attributeValueIds)
    {
        var stored = await EntityStore.GetAsync<ProductVariant>(variant.Id);
        if (stored == null) return null;
        // A null attributeValueIds keeps the stored list, while an empty array clears it.
        variant.AttributeValueIds = attributeValueIds?.ToList() ?? stored.AttributeValueIds;
        return await EntityStore.UpdateAsync(variant);
    }

    public static Task<bool> DeleteVariantAsync(long id) => EntityStore.DeleteAsync<ProductVariant>(id);

    public static Task<ProductVariant> ChangeVariantStatusAsync(long id, EntityStatus status) => EntityStore.ChangeAsync<ProductVariant>(id, v => v.Status = status);
    public static Task<ProductVariant> ForceVariantStockAsync(long id, bool forceOutOfStock) => EntityStore.ChangeAsync<ProductVariant>(id, v => v.ForceOutOfStock = forceOutOfStock);

    public static async Task<bool> AddVariantAttributeValueAsync(long variantId, long entityFieldValueId) =>
        await EntityStore.ChangeAsync<ProductVariant>(variantId, v =>
        {
            // An id already present is not added again.
            if (!v.AttributeValueIds.Contains(entityFieldValueId)) v.AttributeValueIds.Add(entityFieldValueId);
        }) != null;

    /// <summary>
    /// True whenever ChangeAsync returns the variant, even if the id was not in its list.
    /// </summary>
    public static async Task<bool> DeleteVariantAttributeValueAsync(long variantId, long entityFieldValueId) =>
        await EntityStore.ChangeAsync<ProductVariant>(variantId, v => v.AttributeValueIds.Remove(entityFieldValueId)) != null;

    /// <summary>Inserts the new variants with their values, deletes the others; returns the product's variants.</summary>
    public static async Task<ProductVariantCollection> RegenerateVariantsAsync(long productId, Dictionary<ProductVariant, long[]> toInsert, List<ProductVariant> toDelete)
    {
        // Deletions run before inserts, with duplicate ids removed by Distinct.
        await EntityStore.DeleteManyAsync<ProductVariant>(toDelete.Select(v => v.Id).Distinct(), v => v.ProductId == productId);
        foreach (var (variant, ids) in toInsert) await CreateVariantAsync(variant, ids);
        return await GetVariantsAsync(new ProductVariantQuery { ProductId = productId });
    }

    /// <summary>
    /// A variant's values (variantId &gt; 0), or every value of the product: one row a variant it makes
    /// (ProductVariantId set), and the values no variant uses (ProductVariantId 0). Each row's Id is the value's.
    /// </summary>
    public static async Task<ProductAttributeValueCollection> GetProductAttributeValuesAsync(long productId, long variantId = 0, bool skipCache = false)
    {
        // With a variant id the list is that one variant, which may be null if not found;
        // otherwise it holds all the product's variants, Deleted ones included.
        var variants = variantId > 0
            ? [await EntityStore.GetAsync<ProductVariant>(variantId)]
            : await EntityStore.ListAsync<ProductVariant>(v => v.ProductId == productId);
        // A found variant's ProductId replaces the argument, so callers may pass productId 0 with
        // a variant id.
        productId = variants.FirstOrDefault()?.ProductId ?? productId;
        // Values are keyed by id for the join with each variant's AttributeValueIds; ids with no
        // stored value are skipped.
        var values = (await EntityStore.ListAsync<EntityFieldValue>(v => v.EntityType == EntityType.Product && v.EntityId == productId)).ToDictionary(v => v.Id);
        var result = new ProductAttributeValueCollection();
        foreach (var variant in variants.Where(v => v != null))
            result.AddRange(variant.AttributeValueIds.Where(values.ContainsKey).Select(id => Row(values[id], variant.Id)));
        // Unused values are added only when the whole product is listed.
        if (variantId <= 0)
        {
            var used = variants.SelectMany(v => v.AttributeValueIds).ToHashSet();
            result.AddRange(values.Values.Where(v => !used.Contains(v.Id)).Select(v => Row(v, 0)));
        }

        result.TotalRecordsCount = result.Count;
        return result;
    }

    private static ProductAttributeValue Row(EntityFieldValue value, long variantId)
    {
        // The value is copied into a row by a JSON round trip; Id and ProductVariantId are then
        // set explicitly.
        var row = value.JsonSerialize().JsonDeserialize<ProductAttributeValue>();
        row.Id = value.Id;
        row.ProductVariantId = variantId;
        return row;
    }
}
