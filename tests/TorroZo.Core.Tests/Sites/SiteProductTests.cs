/*
 * Tests site products on top of a shared fixture. StoreAsync makes a site, a "Kitchen" group
 * navigation item and two products in one product category, then imports that category into the
 * group. The tests check the routes and meta keywords the import produces, reading a product
 * through one of its variants, detaching products, view history and recommendations, attribute
 * values, linking a product to a second category, and renaming a product together with its route.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Products;
using TorroZo.Common.Sites;
using TorroZo.Core.Sites;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Sites;

public class SiteProductTests
{
    /// <summary>
    /// Only Mug has a Sku. Both products share one ProductCategoryId, so the import is expected to
    /// report 2.
    /// </summary>
    private static async Task<(OSite Site, OSiteNavigationItem Category, Product Mug, Product Cup)> StoreAsync()
    {
        var site = await SiteTests.NewSiteAsync();
        var category = await OSiteNavigationItemManager.CreateNavigationItemAsync(new OSiteNavigationItem
            { AccountId = site.AccountId, EntityType = EntityType.OSite, EntityId = site.Id, Name = "Kitchen", SiteContentType = OSiteContentType.Group });
        var productCategoryId = TestHost.NewId();
        var mug = await EntityStore.InsertAsync(new Product { AccountId = site.AccountId, Name = "Mug", Sku = "M1", ProductCategoryId = productCategoryId });
        var cup = await EntityStore.InsertAsync(new Product { AccountId = site.AccountId, Name = "Cup", ProductCategoryId = productCategoryId });
        Assert.Equal(2, await OSiteProductManager.ImportProductsAsync(site.Id, category.Id, productCategoryId));
        return (site, category, mug, cup);
    }

    [Fact]
    public async Task ImportedProductsGetRoutesAndAreListedReadWithAVariantAndDetached()
    {
        var (site, category, mug, cup) = await StoreAsync();
        var route = Assert.Single(await OSiteRouteManager.GetPermalinkRoutesAsync(0, 0, site.Id, productId: mug.Id));
        // The slug comes from the name "Mug", and the meta keywords are expected to join the name,
        // the group name and the Sku as "Mug, Kitchen, M1". EntityCategoryId points at the group
        // navigation item, not at the product category.
        Assert.Equal(("/products/mug", "Mug, Kitchen, M1", category.Id), (route.UrlExpression, route.MetaKeywords, route.EntityCategoryId));
        // The site cache is expected to be readable after the import.
        Assert.NotNull((await OSiteManager.GetSiteCacheAsync(site.Id)).Site);

        var variant = await EntityStore.InsertAsync(new ProductVariant { ProductId = mug.Id, Name = "Blue" });
        // Only the site and a variant id are given. The product is expected to be found through
        // its variant, with that variant returned as DefaultVariant and the group as its one
        // category.
        var read = await OSiteProductManager.GetSiteProductAsync(new SiteProductSearchQuery { SiteId = site.Id, ProductVariantId = variant.Id });
        Assert.Equal((mug.Id, variant.Id, "Kitchen"), (read.Id, read.DefaultVariant.Id, Assert.Single(read.AssociatedSiteProductCategories).Name));
        // After Cup is detached from the group, the site listing is expected to hold Mug alone.
        Assert.True(await OSiteProductManager.DetachProductsAsync(category.Id, [cup.Id]));
        Assert.Equal(mug.Id, Assert.Single(await OSiteProductManager.GetSiteProductsAsync(new SiteProductSearchQuery { SiteId = site.Id })).Id);
    }

    [Fact]
    public async Task ViewsAreRecordedAndGiveHistoryAndRecommendations()
    {
        var (site, _, mug, cup) = await StoreAsync();
        // A view that has a UserId but no fingerprint or account is expected to be refused with
        // false.
        Assert.False(await OSiteProductManager.PopulateViewHistoryAsync(new OSiteProductViewHistory { ProductId = mug.Id, UserId = 4 }));
        Assert.True(await OSiteProductManager.PopulateViewHistoryAsync(new OSiteProductViewHistory { ProductId = cup.Id, ClientFingerprint = "fp", AccountId = site.AccountId }));
        // Mug is viewed after Cup with the same fingerprint, so the history below is expected
        // newest first: Mug, then Cup.
        await OSiteProductManager.PopulateViewHistoryAsync(new OSiteProductViewHistory { ProductId = mug.Id, ClientFingerprint = "fp", AccountId = site.AccountId });

        var history = new SiteProductViewHistorySearchQuery { AccountId = site.AccountId };
        Assert.Equal([mug.Id, cup.Id], (await OSiteProductManager.GetViewHistorySiteProductsAsync(history)).Select(p => p.Id));
        // The query object passed in is expected to come back with ViewHistoryToUtc filled in,
        // close to the current time.
        Assert.True(history.ViewHistoryToUtc > DateTime.UtcNow.AddMinutes(-1));
        // Each call turns off one source of recommendations with its flag. Both are expected to
        // give Cup alone for Mug, and Mug itself is never in the result.
        Assert.Equal(cup.Id, Assert.Single(await OSiteProductManager.GetSiteProductRecommendationAsync(0, 0, site.AccountId, mug.Id, siteId: site.Id, includeAutoRecommendation: false)).Id);
        Assert.Equal(cup.Id, Assert.Single(await OSiteProductManager.GetSiteProductRecommendationAsync(0, 0, site.AccountId, mug.Id, includeRelatedProduct: false)).Id);
    }

    [Fact]
    public async Task AttributesCategoryLinksAndTheProductWithItsRouteAreUpdated()
    {
        var (site, category, mug, _) = await StoreAsync();
        // The value carries no field id or alias and is expected to be listed for the site when
        // the query is null.
        await EntityStore.InsertAsync(new EntityFieldValue { AccountId = site.AccountId, EntityType = EntityType.Product, EntityId = mug.Id, Value = "blue" });
        Assert.Equal("blue", Assert.Single(await OSiteProductManager.GetSiteProductAttributeValuesByQueryAsync(site.AccountId, site.Id, null)).Value);

        var sale = await OSiteNavigationItemManager.CreateNavigationItemAsync(new OSiteNavigationItem
            { AccountId = site.AccountId, EntityType = EntityType.OSite, EntityId = site.Id, Name = "Sale", SiteContentType = OSiteContentType.Group });
        // Linking Mug to a second group, "Sale", is expected to store a new association with a
        // positive Id. After that, the Sale listing holds Mug.
        Assert.True((await OSiteProductManager.UpdateSiteProductCategoryAssociationAsync(new OSiteProductCategoryAssociation { EntityId = mug.Id, EntityCategoryId = sale.Id })).Id > 0);
        Assert.Single(await OSiteProductManager.GetSiteProductsAsync(new SiteProductSearchQuery { SiteProductCategoryId = sale.Id }));

        // The name and the url are changed in one call. Afterwards "/big-mug" is expected to
        // resolve to Mug, and the product read by id to carry the new name.
        Assert.True(await OSiteProductManager.UpdateSiteProductAndRoute(new OSiteProductAndRoute { EntityId = mug.Id, SiteId = site.Id, Name = "Big mug", UrlExpression = "/big-mug" }));
        Assert.Equal(mug.Id, (await OSiteRouteManager.GetPermalinkRouteAsync(site.Id, "/big-mug")).ProductId);
        Assert.Equal("Big mug", (await OSiteProductManager.GetSiteProductAsync(new SiteProductSearchQuery { ProductId = mug.Id })).Name);
    }
}
