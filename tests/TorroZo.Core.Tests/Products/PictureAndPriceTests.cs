/*
 * Covers product pictures, cross-account sourcing and promoting, and the displayed price. Each
 * test starts from a product made by Catalog.NewProductAsync with a unit price of 10. Pictures are
 * uploaded as file items in product storage and then managed through ProductPictureManager by
 * product and file item id. The sourcing test shows that a product promoted to a sales channel can
 * be found and imported by another account, and copied to a promoter on approval. The price test
 * traces how VAT handling, order quantity and the better of two promotions combine into the
 * displayed price.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Products;
using TorroZo.Common.Promotions;
using TorroZo.Common.Sales;
using TorroZo.Common.Storage;
using TorroZo.Common.Taxes;
using TorroZo.Core.Products;
using TorroZo.Core.Promotions;
using TorroZo.Core.Storage;
using TorroZo.Core.Taxes;

namespace TorroZo.Core.Tests.Products;

public class PictureAndPriceTests
{
    /// <summary>
    /// Each picture is a three-byte stream holding the text png, with Length set to match.
    /// </summary>
    private static FileData Picture(string name) => new() { FileName = name, Length = 3, Data = new MemoryStream("png"u8.ToArray()) };

    [Fact]
    public async Task PicturesAreUploadedToBlobStorageAndManaged()
    {
        var product = await Catalog.NewProductAsync();
        var pictures = await ProductPictureManager.CreateProductPicturesAsync(product.AccountId, product.Id, [Picture("front.png"), Picture("back.png")]);
        Assert.Equal(2, pictures.Count);
        // Of the two pictures, front.png, the first one passed, is the one marked default, as the
        // file name check below confirms.
        var front = pictures.Single(p => p.IsDefaultPicture);
        var file = await FileItemManager.GetFileItemAsync(front.FileItemId);
        Assert.Equal((StorageType.Product, "front.png"), (file.StorageType, file.Name));
        // The stored content reads back as the same text that was uploaded.
        Assert.Equal("png", await FileItemManager.GetFileItemTextContentAsync(file));

        Assert.Equal(front.FileItemId, (await ProductPictureManager.GetProductPicturesAsync(new ProductPictureSearchQuery { ProductId = product.Id }))[0].FileItemId);
        Assert.Equal(front.FileItemId, (await ProductPictureManager.GetProductPreviewPictureAsync(product.Id)).FileItemId);
        var back = pictures.Single(p => !p.IsDefaultPicture);
        // Making back the default switches the preview picture to it.
        Assert.True(await ProductPictureManager.SetDefaultPictureAsync(product.Id, back.FileItemId));
        Assert.Equal(back.FileItemId, (await ProductPictureManager.GetProductPreviewPictureAsync(product.Id)).FileItemId);
        back.SortOrder = 9;
        Assert.Equal(9, (await ProductPictureManager.UpdateProductPictureAsync(back)).SortOrder);
        Assert.Equal(2, (await ProductPictureManager.UpdateProductPicturesAsync([front, back])).Count);
        // A single picture with a different account id makes the whole batch update return null.
        Assert.Null(await ProductPictureManager.UpdateProductPicturesAsync([front, new ProductPicture { ProductId = product.Id, AccountId = 1 }]));

        // Associating the same file item with variant 77 adds a second picture record, so a search
        // by that file item finds two.
        var onVariant = await ProductPictureManager.AssociateProductPictureAsync(front.FileItemId, product.Id, 77, 1);
        Assert.Equal(77, onVariant.ProductVariantId);
        Assert.Equal(2, (await ProductPictureManager.GetProductPicturesAsync(new ProductPictureSearchQuery { AssociatedFileItemId = front.FileItemId })).Count);
        Assert.True(await ProductPictureManager.DissociateProductPictureAsync(front.FileItemId, product.Id, 77));
        // After the variant is dissociated and the front picture deleted, only back remains on the
        // product.
        Assert.True(await ProductPictureManager.DeleteProductPictureAsync(product.Id, front.FileItemId));
        Assert.Single(await ProductPictureManager.GetProductPicturesAsync(new ProductPictureSearchQuery { ProductId = product.Id }));
        // Account id 0 yields an empty list and nothing is uploaded.
        Assert.Empty(await ProductPictureManager.CreateProductPicturesAsync(0, product.Id, [Picture("x.png")]));
    }

    [Fact]
    public async Task ProductIsSourcedImportedAndApprovedForAPromoter()
    {
        var product = await Catalog.NewProductAsync("Mug");
        // Promoting the product to sales channel 55 lets another account find it through
        // ProductSourcingManager.
        await ProductManager.TorroZoPromoterAsync(product.AccountId, [product.Id], 55);
        var buyer = TestHost.NewId();
        Assert.Contains(await ProductSourcingManager.GetProductsAsync(new ProductQuery { AccountId = buyer, NameKeywords = "Mug" }), p => p.Id == product.Id);
        Assert.Equal("Mug", (await ProductSourcingManager.GetProductAsync(product.Id)).Name);
        Assert.Empty(await ProductSourcingManager.GetProductVariantsAsync(new ProductVariantQuery { ProductId = product.Id }));
        Assert.True(await ProductSourcingManager.ImportProductAsync(new ProductSourcingImportParam { AccountId = buyer, ProductId = product.Id }));
        var imported = Assert.Single(await ProductManager.GetProductsAsync(new ProductQuery { AccountId = buyer }));
        // The import copies the unit price 10 but not the tax category or the promoted channels,
        // which come out as 0 and empty.
        Assert.Equal((10m, 0L, 0), (imported.CurrentUnitPrice.UnitPrice, imported.TaxCategoryId, imported.PromotedToSalesChannelIds.Count));

        var promoter = TestHost.NewId();
        var association = new PromoterProductAssociation { PromoterAccountId = promoter, SalesChannelType = SalesChannelType.InternetRetail };
        // Approval copies the product into the promoter's account and sets association.Id, which
        // the disapproval then uses.
        Assert.True(await ProductPromotingManger.ApproveAsync(association, new ProductSourcingImportParam { AccountId = product.AccountId, ProductId = product.Id }));
        Assert.Single(await ProductManager.GetProductsAsync(new ProductQuery { AccountId = promoter }));
        Assert.True(await ProductPromotingManger.DisapproveAsync(association.Id));
        // A Wholesale association with no promoter account is refused with false.
        Assert.False(await ProductPromotingManger.ApproveAsync(new PromoterProductAssociation { SalesChannelType = SalesChannelType.Wholesale },
            new ProductSourcingImportParam { AccountId = product.AccountId, ProductId = product.Id }));
    }

    [Fact]
    public async Task DisplayPriceAppliesTheBestPromotionQuantityAndTax()
    {
        var product = await Catalog.NewProductAsync();
        var account = new TorroZoAccount { Id = product.AccountId, ProductPriceVatCalculationType = PriceVatCalculationType.IncludingVat };
        await TaxManager.CreateTaxRateAsync(new TaxRate { AccountId = account.Id, CountryId = 44, TaxCategoryId = product.TaxCategoryId, Rate = 0.25m });
        Assert.Equal(0.25m, await product.GetProductTaxRateAsync(account, 44));
        // The rate applies only to country 44, so country 45 gives 0.
        Assert.Equal(0, await product.GetProductTaxRateAsync(account, 45));
        Assert.Equal(0.25m, await new SalesOrderItem { ProductId = product.Id }.GetProductTaxRateAsync(account, 44));
        Assert.Equal(0.25m, await new ProductVariant { Id = 1, TaxCategoryId = product.TaxCategoryId }.GetProductTaxRateAsync(account, 44));
        // With IncludingVat, 2 × 10 = 20 is taken as gross and shown without tax: 20 / 1.25 = 16.
        Assert.Equal(16, await product.DisplayPriceAsync(account, null, itemOrderQuantity: 2, taxCountryId: 44));
        // With TaxExcludedPrice the tax is added instead: 20 × 1.25 = 25.
        Assert.Equal(25, await product.DisplayPriceAsync(new TorroZoAccount { Id = account.Id, ProductPriceVatCalculationType = PriceVatCalculationType.TaxExcludedPrice },
            null, itemOrderQuantity: 2, taxCountryId: 44));

        // Two active ProductsMix promotions are tied to the product: 10 percent off, and 3 off.
        foreach (var (discount, type) in new[] { (0.1m, DiscountType.Percentage), (3m, DiscountType.FixedValue) })
        {
            var promotion = await PromotionManager.CreatePromotion(new Promotion
                { AccountId = account.Id, Status = EntityStatus.Active, PromotionType = PromotionType.ProductsMix, DiscountType = type, Discount = discount });
            await PromotionCriterionManager.CreatePromotionCriterion(new PromotionCriterion { PromotionId = promotion.Id, AssociatedProductId = product.Id, Status = EntityStatus.Active });
        }

        // 11.2 = (20 − 2 × 3) / 1.25. The fixed 3 per unit gives 14, which is lower than the 18
        // from 10 percent, so the fixed discount is the one applied.
        Assert.Equal(11.2m, await product.DisplayPriceAsync(account, null, itemOrderQuantity: 2, taxCountryId: 44));
        // With usePreviousPrice, the default quantity and no VAT type set, the shown price is the
        // unit price 10.
        Assert.Equal(10, await product.DisplayPriceAsync(new TorroZoAccount { Id = account.Id }, null, usePreviousPrice: true));
        // Copies the current price into PreviousUnitPrice, so the unit price of 10 appears there.
        product.AssignCurrentPriceAsPreviousPrice();
        Assert.Equal(10, product.PreviousUnitPrice.UnitPrice);
    }
}
