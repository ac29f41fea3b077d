using TorroZo.Common.Products;

namespace TorroZo.Data.Products;

/// <summary>The catalogues of other accounts: their Active products, and copying one into an account.</summary>
public static class ProductSourcingCommand
{
    public static async Task<ProductCollection> GetProductsAsync(ProductQuery query) =>
        (await EntityStore.ListAsync<Product>(p => p.AccountId != query.AccountId && p.Status == EntityStatus.Active &&
            $"{p.Name} {p.Sku}".MatchesKeywords(query.NameKeywords)))
        .Page<Product, ProductCollection>(query.PageIndex, query.PageSize);

    public static Task<Product> GetProductAsync(long productId) => ProductCommand.GetProductAsync(productId);

    public static async Task<ProductVariantCollection> GetProductVariantsAsync(ProductVariantQuery query) =>
        (await ProductVariantCommand.GetVariantsAsync(new ProductVariantQuery
            { ProductId = query.ProductId, Statuses = [EntityStatus.Active], PageIndex = query.PageIndex, PageSize = query.PageSize })).ToCollection<ProductVariant, ProductVariantCollection>();

    /// <summary>
    /// Copies the product into the account, priced at its price of the price group (its default price when the group has none), without the
    /// source account's channels, tax and product categories and units.
    /// </summary>
    public static async Task<bool> ImportProductAsync(ProductSourcingImportParam param)
    {
        var source = await ProductCommand.GetProductAsync(param.ProductId);
        if (source == null || param.AccountId <= 0) return false;
        var copy = source.JsonSerialize().JsonDeserialize<Product>();
        copy.Id = 0;
        copy.AccountId = param.AccountId;
        copy.DefaultStockMeasureUnitId = copy.TaxCategoryId = copy.ProductCategoryId = 0;
        copy.BaseMeasureUnit = null;
        copy.PromotedToSalesChannelIds = [];
        copy.SpecificationTemplateEntityId = source.Id;
        copy.CurrentUnitPrice = (await EntityStore.ListAsync<TierPrice>(p => p.ProductId == source.Id && p.ProductVariantId == 0 &&
            p.TierPriceGroupId == param.PriceGroupId && p.Status == EntityStatus.Active)).FirstOrDefault() ?? source.CurrentUnitPrice;
        return (await ProductCommand.CreateProductAsync(copy, false))?.Id > 0;
    }
}
