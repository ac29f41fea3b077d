/*
 * Exercises the product managers end to end: product create, update, listing and reports, and
 * variants and attribute combinations generated from entity-field attributes. It also covers
 * cloning, categories, performance, reviews, tier price groups and quantity-matched tier prices.
 * Each test starts from a fresh account and product from Catalog.NewProductAsync. The variant and
 * combination tests first call AddAttributesAsync, whose returned values are indexed by position
 * as Red, Blue and S. Variants are regenerated before combinations, and both are built from those
 * attribute values, so the names and SKUs asserted below follow from those three values.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Products;
using TorroZo.Core.Entities;
using TorroZo.Core.Inventory;
using TorroZo.Core.Products;

namespace TorroZo.Core.Tests.Products;

public class ProductTests
{
    /// <summary>Colour (Red, Blue) and Size (S) attributes on the product; returns the values.</summary>
    internal static async Task<List<EntityFieldValue>> AddAttributesAsync(Product product)
    {
        // Values are appended in loop order, so the list is [Red, Blue, S], and the tests index it
        // by position.
        var values = new List<EntityFieldValue>();
        foreach (var (name, options) in new[] { ("Colour", new[] { "Red", "Blue" }), ("Size", new[] { "S" }) })
        {
            // Each field is grouped under this product, and GetProductAttributesAsync later counts
            // the two fields as its attributes.
            var field = await EntityFieldManager.CreateFieldAsync(new EntityField
                { AccountId = product.AccountId, EntityType = EntityType.Product, GroupEntityType = EntityType.Product, GroupEntityId = product.Id, Name = name });
            foreach (var option in options)
                values.Add(await EntityFieldValueManager.CreateValueAsync(new EntityFieldValue
                    { AccountId = product.AccountId, EntityType = EntityType.Product, EntityId = product.Id, EntityFieldId = field.Id, Value = option }));
        }

        return values;
    }

    [Fact]
    public async Task ProductIsCreatedUpdatedListedAndReported()
    {
        var product = await Catalog.NewProductAsync();
        Assert.Equal(10, product.CurrentUnitPrice.UnitPrice);
        product.Name = "Linen shirt";
        // The update returns the stored product, so its new name can be checked directly.
        Assert.Equal("Linen shirt", (await ProductManager.UpdateProductAsync(product)).Name);
        var other = await ProductManager.CreateProductAsync(new Product { AccountId = product.AccountId, Name = "Hat", Status = EntityStatus.Draft });
        // Creating the already-created product again returns null rather than a duplicate.
        Assert.Null(await ProductManager.CreateProductAsync(other));
        // Sort value -1 moves Hat ahead of Linen shirt in the default listing order.
        Assert.True(await ProductManager.UpdateProductSortingAsync(product.AccountId, [other.Id], -1));
        Assert.Equal(["Hat", "Linen shirt"], (await ProductManager.GetProductsAsync(new ProductQuery { AccountId = product.AccountId })).Select(p => p.Name));
        // The keyword search matches "linen" against "Linen shirt" whatever the case.
        Assert.Single(await ProductManager.GetProductsAsync(new ProductQuery { AccountId = product.AccountId, NameKeywords = "linen" }));
        Assert.True(await ProductManager.UpdateProductStockControlStatusAsync(product.Id, true));
        Assert.True(await ProductManager.UpdateProductStatusAsync(other.Id, EntityStatus.Active));
        var report = await ProductManager.GetProductSummaryReportAsync(product.AccountId);
        // After Hat is made Active, both products count as active and none as draft.
        Assert.Equal((2, 2, 0), (report.TotalProducts, report.ActiveProducts, report.DraftProducts));
        // The list overload sets both products to InActive in one call, while the stock-control
        // flag set earlier is kept.
        Assert.True(await ProductManager.UpdateProductStatusAsync([product.Id, other.Id], EntityStatus.InActive));
        var stored = await ProductManager.GetProductAsync(product.Id);
        Assert.Equal((EntityStatus.InActive, true), (stored.Status, stored.StockControlEnabled));
        Assert.True(await ProductManager.TorroZoPromoterAsync(product.AccountId, [product.Id], 55));
        // Promoting records channel 55 in PromotedToSalesChannelIds.
        Assert.Equal([55L], (await ProductManager.GetProductAsync(product.Id)).PromotedToSalesChannelIds);
        // Product id 0 is refused with false, and account 0 gets no report.
        Assert.False(await ProductManager.UpdateProductStatusAsync(0, EntityStatus.Active));
        Assert.Null(await ProductManager.GetProductSummaryReportAsync(0));
    }

    [Fact]
    public async Task VariantsAreRegeneratedFromAttributesFoundByBarcodeAndCloned()
    {
        var product = await Catalog.NewProductAsync();
        var values = await AddAttributesAsync(product);
        Assert.Equal(2, (await ProductManager.GetProductAttributesAsync(product.Id)).Count);
        var variants = await ProductVariantManager.RegenerateVariantsAsync(product.Id);
        // There is one variant per pairing of Colour and Size values, named after the product: 2
        // colours × 1 size = 2 variants.
        Assert.Equal(["Shirt Red, S", "Shirt Blue, S"], variants.Select(v => v.Name));
        // A second regeneration returns an empty list once the pairings already have variants.
        Assert.Empty(await ProductVariantManager.RegenerateVariantsAsync(product.Id));
        // The Red variant carries Red and S, which are values[0] and values[2].
        Assert.Equal([values[0].Id, values[2].Id], (await ProductManager.GetProductAttributeValuesAsync(variantId: variants[0].Id)).Select(v => v.Id));

        var red = variants[0];
        red.Barcode = "5012345678900";
        await ProductVariantManager.UpdateVariantAsync(red);
        variants[1].Barcode = red.Barcode;
        await ProductVariantManager.UpdateVariantAsync(variants[1]);
        // With UniqueProductOrVariantSearch, a barcode match returns one entry per matching
        // variant, each with that variant as its DefaultVariant.
        Assert.Equal([red.Id, variants[1].Id], (await ProductManager.GetProductsAsync(new ProductQuery
            { AccountId = product.AccountId, NameKeywords = red.Barcode, UniqueProductOrVariantSearch = true })).Select(p => p.DefaultVariant.Id));
        Assert.True((await ProductVariantManager.ForceVariantStockAsync(red.Id, true)).ForceOutOfStock);
        // The status change returns the updated variant, which is InActive from here on.
        Assert.Equal(EntityStatus.InActive, (await ProductVariantManager.ChangeVariantStatusAsync(variants[1].Id, EntityStatus.InActive)).Status);
        // Removing S from Red and adding it back leaves Red with the same two values.
        Assert.True(await ProductVariantManager.DeleteVariantAttributeValueAsync(red.Id, values[2].Id));
        Assert.True(await ProductVariantManager.AddVariantAttributeValueAsync(red.Id, values[2].Id));
        // With Blue now InActive, only the Red variant is found by the shared barcode.
        var found = Assert.Single(await ProductManager.GetProductsAsync(new ProductQuery
            { AccountId = product.AccountId, NameKeywords = "5012345678900", UniqueProductOrVariantSearch = true }));
        Assert.Equal(red.Id, found.DefaultVariant.Id);
        // Passing a variant id makes that variant the DefaultVariant of the returned product.
        Assert.Equal(red.Id, (await ProductManager.GetProductAsync(product.Id, red.Id)).DefaultVariant.Id);

        var clone = await ProductManager.CloneProduct(product.Id);
        Assert.NotEqual(product.Id, clone.Id);
        // At this point the clone has one variant with two attribute values, the price 10 and a
        // base measure unit.
        Assert.Equal((1, 10m, 2, true), (clone.TotalVariants, clone.CurrentUnitPrice.UnitPrice, clone.DefaultVariant.AttributeValueIds.Count, clone.BaseMeasureUnit?.IsBaseUnit));
        var cloneValues = await ProductManager.GetProductAttributeValuesAsync(clone.Id);
        Assert.Equal(3, cloneValues.Count);
        // Each copied attribute value points back to one of the source values through
        // ClonedFromValueId.
        Assert.All(cloneValues, v => Assert.Contains(v.ClonedFromValueId, values.Select(s => s.Id)));
        // Once the product is marked as a specification template, CloneProductAsync gives another
        // account a copy with the attributes and values but no variants, linked back by
        // SpecificationTemplateEntityId.
        product.IsSpecificationTemplate = true;
        await ProductManager.UpdateProductAsync(product);
        var owner = TestHost.NewId();
        var copy = await ProductManager.CloneProductAsync(product.Id, owner);
        Assert.Equal((0, 2, owner, true, product.Id), (copy.TotalVariants, (await ProductManager.GetProductAttributesAsync(copy.Id)).Count, copy.AccountId,
            copy.BaseMeasureUnit?.IsBaseUnit, copy.SpecificationTemplateEntityId));
        Assert.Equal(3, (await ProductManager.GetProductAttributeValuesAsync(copy.Id)).Count);
        Assert.True(await ProductVariantManager.DeleteVariantAsync(variants[1].Id));
        // Id 0 gives null.
        Assert.Null(await ProductManager.CloneProduct(0));
    }

    [Fact]
    public async Task CombinationsAreRegeneratedAndEdited()
    {
        var product = await Catalog.NewProductAsync();
        var values = await AddAttributesAsync(product);
        await ProductVariantManager.RegenerateVariantsAsync(product.Id);
        // Combinations are built after the variants regenerated above. Their SKUs join the product
        // SKU SH with the size and then the upper-case colour.
        var combinations = await ProductAttributeCombinationManager.RegenerateCombinationsAsync(product.Id);
        Assert.Equal(["SH-S-RED", "SH-S-BLUE"], combinations.Select(c => c.CombinationSku));
        // Unlike variants, regenerating a second time still returns two combinations rather than
        // an empty list.
        Assert.Equal(2, (await ProductAttributeCombinationManager.RegenerateCombinationsAsync(product.Id)).Count);
        var red = combinations[0];
        // Filtering by the Red value id finds only the Red combination.
        Assert.Equal(red.Id, Assert.Single(await ProductAttributeCombinationManager.GetCombinationsAsync(0, 0, product.Id, combinationValueIds: [values[0].Id])).Id);
        red.Name = "Red small";
        Assert.Equal("Red small", (await ProductAttributeCombinationManager.UpdateCombinationAsync(red, null)).Name);
        // Removing S from Red and adding it back both report true.
        Assert.True(await ProductAttributeCombinationManager.DeleteCombinationAttributeValueAsync(red.Id, values[2].Id));
        Assert.True(await ProductAttributeCombinationManager.AddAttributeCombinationValueAsync(red.Id, values[2].Id));
        await ProductAttributeCombinationManager.ChangeCombinationStatusAsync(red.Id, EntityStatus.InActive);
        // Once Red is InActive, the listing shows only Blue.
        Assert.Single(await ProductAttributeCombinationManager.GetCombinationsAsync(0, 0, product.Id));
        // A combination can also be created by hand with explicit value ids, here Blue only.
        var made = await ProductAttributeCombinationManager.CreateCombinationAsync(new ProductAttributeCombination { ProductId = product.Id, Name = "x", Status = EntityStatus.Active }, [values[1].Id]);
        Assert.Equal(made.Id, (await ProductAttributeCombinationManager.GetCombinationAsync(made.Id)).Id);
        Assert.True(await ProductAttributeCombinationManager.DeleteCombinationAsync(made.Id));
    }

    [Fact]
    public async Task CategoriesSeedTheDefaultAndStatsReviewsAndGroupsAreKept()
    {
        var product = await Catalog.NewProductAsync();
        // The new account's only category is the seeded Default Category.
        var category = Assert.Single(await ProductCategoryManager.GetProductCategoriesAsync(product.AccountId));
        Assert.Equal("Default Category", category.Name);
        category.Name = "Tops";
        Assert.Equal("Tops", (await ProductCategoryManager.UpdateProductCategoryAsync(category)).Name);
        Assert.Equal("Tops", (await ProductCategoryManager.GetProductCategoryAsync(category.Id)).Name);
        Assert.True(await ProductCategoryManager.DeleteProductCategoryAsync(category.Id));

        await ProductPerformanceManager.UpdatePerformanceAsync(new ProductPerformance { ProductId = product.Id, SiteId = 2, ViewCount = 3 });
        // Performance is kept per product and site: the second update sets ViewCount to 5 rather
        // than adding 5 to 3.
        await ProductPerformanceManager.UpdatePerformanceAsync(new ProductPerformance { ProductId = product.Id, SiteId = 2, ViewCount = 5 });
        Assert.Equal(5, (await ProductPerformanceManager.GetProductPerformanceAsync(product.Id, 2)).ViewCount);
        // Without a SiteId the update returns null.
        Assert.Null(await ProductPerformanceManager.UpdatePerformanceAsync(new ProductPerformance { ProductId = product.Id }));

        var review = await ProductReviewManager.CreateNewReviewAsync(new ProductReview { ProductId = product.Id, ReviewedByUserId = 9, Stars = 4 });
        review.Stars = 5;
        await ProductReviewManager.UpdateReviewAsync(review);
        Assert.Equal(5, Assert.Single(await ProductReviewManager.GetReviewsAsync(product.Id)).Stars);
        // A second review from the same user for the same product, here also without stars,
        // returns null.
        Assert.Null(await ProductReviewManager.CreateNewReviewAsync(new ProductReview { ProductId = product.Id, ReviewedByUserId = 9 }));

        var group = await TierPriceGroupManager.CreateGroupAsync(new TierPriceGroup { AccountId = product.AccountId, Name = "Trade" });
        group.Name = "Wholesale";
        Assert.Equal("Wholesale", (await TierPriceGroupManager.UpdateGroupAsync(group)).Name);
        // Only the one group belongs to the new account.
        Assert.Single(await TierPriceGroupManager.GetGroupsByAccountAsync(product.AccountId));
        Assert.True(await TierPriceGroupManager.DeleteGroupAsync(group.Id));
        // Deleting a group that is already deleted returns false.
        Assert.False(await TierPriceGroupManager.DeleteGroupAsync(group.Id));
    }

    [Fact]
    public async Task TierPricesMatchTheQuantityAndKeepHistory()
    {
        var product = await Catalog.NewProductAsync();
        var bulk = await TierPriceManager.CreateTierPriceAsync(new TierPrice { ProductId = product.Id, CurrencyId = 1, MinOrderQuantity = 10, UnitPrice = 8 });
        // There are two bands: 10 and up at 8, and 1 to 9 at 9.
        await TierPriceManager.CreateTierPriceAsync(new TierPrice { ProductId = product.Id, CurrencyId = 1, MinOrderQuantity = 1, MaxOrderQuantity = 9, UnitPrice = 9 });
        // Quantity 12 falls in the band from 10 and gets 8. Quantity 3 falls in 1 to 9 and gets 9.
        Assert.Equal(8, (await TierPriceManager.GetMatchedTierPriceAsync(product.Id, 12)).UnitPrice);
        Assert.Equal(9, (await TierPriceManager.GetMatchedTierPriceAsync(product.Id, 3)).UnitPrice);
        bulk.UnitPrice = 7;
        await TierPriceManager.UpdateTierPriceAsync(bulk);
        Assert.Equal(7, (await TierPriceManager.GetTierPriceAsync(bulk.Id)).UnitPrice);
        // Updating the price to 7 writes the previous price 8 into a TierPriceHistory row.
        Assert.Equal(8, Assert.Single(await Data.EntityStore.ListAsync<TierPriceHistory>(h => h.TierPriceId == bulk.Id)).UnitPrice);
        // There are three tier prices: the two added here and one more already on the product.
        Assert.Equal(3, (await TierPriceManager.GetTierPricesAsync(0, 0, product.Id)).Count);
        Assert.True(await TierPriceManager.DeleteTierPriceAsync(bulk.Id));
        // A tier price with only a product id set returns null.
        Assert.Null(await TierPriceManager.CreateTierPriceAsync(new TierPrice { ProductId = product.Id }));
    }
}
