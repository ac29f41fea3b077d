/*
 * Stores products and builds the full product view that callers read. GetProductAsync loads the
 * stored product and fills in derived parts from other records: variant count, default variant,
 * default tier price, base measure unit and stock unit. Create, update and list all return
 * products passed through it. Bulk edits of status, sort order, stock control and channel
 * promotion go through ChangeAsync. ChangeAsync reads, edits, timestamps and saves one product at
 * a time and counts the successful saves.
 */
using TorroZo.Common.Inventory;
using TorroZo.Common.Products;
using TorroZo.Common.Products.Reports;
using TorroZo.Data.Inventory;

namespace TorroZo.Data.Products;

public static class ProductCommand
{
    /// <summary>Stores the product, its current unit price (as the default tier price) and its base measure unit; Undefined status becomes Active.</summary>
    public static async Task<Product> CreateProductAsync(Product product, bool updateStatus)
    {
        if (product.Status == EntityStatus.Undefined) product.Status = EntityStatus.Active;
        // The price is detached before the insert so it is stored as its own TierPrice record, not
        // on the product row.
        var price = product.CurrentUnitPrice;
        product.CurrentUnitPrice = null;
        product.CreatedOnUtc = product.UpdatedOnUtc = DateTime.UtcNow;
        product = await EntityStore.InsertAsync(product);
        if (price != null)
        {
            // The price becomes the new product's default product-level price (variant 0), the
            // exact shape GetProductAsync looks for.
            price.Id = 0;
            price.ProductId = product.Id;
            price.ProductVariantId = 0;
            price.AccountId = product.AccountId;
            price.IsDefaultPrice = true;
            if (price.Status == EntityStatus.Undefined) price.Status = EntityStatus.Active;
            await EntityStore.InsertAsync(price);
        }

        // The base unit is linked only when it carries a stored id.
        if (product.BaseMeasureUnit?.Id > 0) await ProductMeasureUnitCommand.CreateUnitAsync(product.Id, product.BaseMeasureUnit.Id, 1, true);

        // Reloading returns the derived fields, including the price detached above.
        return await GetProductAsync(product.Id);
    }

    /// <summary>
    /// The product with its default variant (the first Active one not forced out of stock; the product is out of stock when even that
    /// one is), current price, base unit, variant count and stock unit filled in.
    /// </summary>
    public static async Task<Product> GetProductAsync(long productId, bool attemptDifferentVariant = false)
    {
        var product = await EntityStore.GetAsync<Product>(productId);
        if (product == null) return null;
        // Variants of every status except Deleted are counted.
        var variants = await EntityStore.ListAsync<ProductVariant>(v => v.ProductId == productId && v.Status != EntityStatus.Deleted);
        product.TotalVariants = variants.Count;
        // Sorting false before true puts Active variants first, then those not forced out of
        // stock. From (InActive, false), (Active, true) and (Active, false), the last one is
        // picked.
        product.DefaultVariant = variants.OrderBy(v => v.Status != EntityStatus.Active).ThenBy(v => v.ForceOutOfStock).FirstOrDefault();
        // The default variant can set the product's out-of-stock flag but never clears a flag
        // already on the product.
        product.ForceOutOfStock |= product.DefaultVariant?.ForceOutOfStock == true;
        // Only an Active default price with variant id 0 counts; without one the stored
        // CurrentUnitPrice is kept.
        product.CurrentUnitPrice = (await EntityStore.ListAsync<TierPrice>(p => p.ProductId == productId && p.ProductVariantId == 0 &&
            p.IsDefaultPrice && p.Status == EntityStatus.Active)).FirstOrDefault() ?? product.CurrentUnitPrice;
        product.BaseMeasureUnit = (await ProductMeasureUnitCommand.GetUnitsAsync(0, 0, productId, 0, 0, null, EntityStatus.Active))
            .FirstOrDefault(u => u.IsBaseUnit);
        // Fallback order: the base unit's id, else the account's first Active measure unit, else
        // 0.
        if (product.DefaultStockMeasureUnitId <= 0)
            product.DefaultStockMeasureUnitId = product.BaseMeasureUnit?.Id ??
                (await EntityStore.ListAsync<MeasureUnit>(u => u.AccountId == product.AccountId && u.Status == EntityStatus.Active)).FirstOrDefault()?.Id ?? 0;
        return product;
    }

    public static async Task<Product> UpdateProductAsync(Product product, bool updateTimestamp, bool updateStatus)
    {
        var stored = await EntityStore.GetAsync<Product>(product.Id);
        if (stored == null) return null;
        // When updateStatus is false the stored status wins, so a general edit cannot change the
        // status.
        if (!updateStatus) product.Status = stored.Status;
        if (updateTimestamp) product.UpdatedOnUtc = DateTime.UtcNow;
        // The update's result is not checked; the product is reloaded either way.
        await EntityStore.UpdateAsync(product);
        return await GetProductAsync(product.Id);
    }

    /// <summary>The keywords match name, SKU or barcode; in unique product-or-variant search, a variant's SKU or barcode too.</summary>
    public static async Task<ProductCollection> GetProductsAsync(ProductQuery query)
    {
        // Variant SKU and barcode matches are collected as product ids only when unique search is
        // on and keywords are given; otherwise the set is empty.
        var variantMatches = query.UniqueProductOrVariantSearch && query.NameKeywords.IsNotNullOrEmpty()
            ? (await EntityStore.ListAsync<ProductVariant>(v => $"{v.Sku} {v.Barcode}".MatchesKeywords(query.NameKeywords))).Select(v => v.ProductId).ToHashSet()
            : [];
        // A null Status hides Deleted products; a given Status, Deleted included, is matched
        // exactly.
        var page = (await EntityStore.ListAsync<Product>(p => (query.AccountId <= 0 || p.AccountId == query.AccountId) &&
                (query.Status == null ? p.Status != EntityStatus.Deleted : p.Status == query.Status) &&
                ($"{p.Name} {p.Sku} {p.Barcode}".MatchesKeywords(query.NameKeywords) || variantMatches.Contains(p.Id))))
            .OrderBy(p => p.SortOrder).ThenBy(p => p.Id).Page<Product, ProductCollection>(query.PageIndex, query.PageSize);
        // Each paged product is replaced by its full view, which costs several store reads per
        // product.
        for (var i = 0; i < page.Count; i++) page[i] = await GetProductAsync(page[i].Id);
        return page;
    }

    public static Task<bool> UpdateProductStatusAsync(long productId, EntityStatus status) => UpdateProductStatusAsync([productId], status);

    /// <summary>
    /// True only when every id was saved; a missing id or a failed update makes it false.
    /// </summary>
    public static async Task<bool> UpdateProductStatusAsync(long[] productIds, EntityStatus status) =>
        await ChangeAsync(productIds, p => p.Status = status) == productIds.Length;

    private static async Task<int> ChangeAsync(IEnumerable<long> ids, Action<Product> change, long accountId = 0)
    {
        var count = 0;
        foreach (var id in ids)
        {
            var product = await EntityStore.GetAsync<Product>(id);
            // With accountId above 0, products of other accounts are skipped and not counted.
            if (product == null || accountId > 0 && product.AccountId != accountId) continue;
            change(product);
            product.UpdatedOnUtc = DateTime.UtcNow;
            if (await EntityStore.UpdateAsync(product) != null) count++;
        }

        return count;
    }

    public static async Task<ProductSummaryReport> GetProductSummaryReportAsync(long accountId, DateTime? dateFrom, DateTime? to)
    {
        // Products are chosen by creation date; a null bound leaves that side open.
        var products = await EntityStore.ListAsync<Product>(p => p.AccountId == accountId && p.Status != EntityStatus.Deleted &&
            (dateFrom == null || p.CreatedOnUtc >= dateFrom) && (to == null || p.CreatedOnUtc <= to));
        // The variant total covers only non-deleted variants of the products in range.
        var ids = products.Select(p => p.Id).ToHashSet();
        return new ProductSummaryReport
        {
            AccountId = accountId, TotalProducts = products.Count, ActiveProducts = products.Count(p => p.Status == EntityStatus.Active),
            DraftProducts = products.Count(p => p.Status == EntityStatus.Draft), InActiveProducts = products.Count(p => p.Status == EntityStatus.InActive),
            TotalVariants = (await EntityStore.ListAsync<ProductVariant>(v => ids.Contains(v.ProductId) && v.Status != EntityStatus.Deleted)).Count
        };
    }

    /// <summary>
    /// True when at least one of the account's products was saved.
    /// </summary>
    public static async Task<bool> UpdateProductSortingAsync(long accountId, long[] productIds, long sortOrder) =>
        await ChangeAsync(productIds, p => p.SortOrder = sortOrder, accountId) > 0;

    /// <summary>
    /// True only when the single product was found and saved.
    /// </summary>
    public static async Task<bool> UpdateProductStockControlStatusAsync(long productId, bool enableStockControl) =>
        await ChangeAsync([productId], p => p.StockControlEnabled = enableStockControl) == 1;

    /// <summary>Lists the account's products on the sales channel.</summary>
    public static async Task<bool> TorroZoPromoterAsync(long accountId, long[] productIds, long channelId) =>
        await ChangeAsync(productIds ?? [], p =>
        {
            // A channel id is added only once, and a null productIds changes nothing and returns
            // false.
            if (!p.PromotedToSalesChannelIds.Contains(channelId)) p.PromotedToSalesChannelIds.Add(channelId);
        }, accountId) > 0;
}
