/*
 * Builds OSiteProduct views from products in the shared SiteProductsAsync. Each product is copied
 * through JSON, and the view gets its default picture's file location and the site categories it
 * is linked to. Search, import, view history and recommendations all go through that method.
 * Import and detach write the OSiteProductCategoryAssociation rows that decide which products a
 * site or site category shows. Product views are also recorded here, and a product's name with its
 * route texts can be updated.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Products;
using TorroZo.Common.Sites;
using TorroZo.Common.Storage;

namespace TorroZo.Data.Sites;

/// <summary>Products as sites show them: a product is on a site through its site category associations.</summary>
public static class OSiteProductCommand
{
    /// <summary>
    /// Loads the links, every navigation item, the default pictures and their files into memory
    /// first. Products are then matched against the filter and the site or category restriction.
    /// </summary>
    private static async Task<List<OSiteProduct>> SiteProductsAsync(Func<Product, bool> filter, long siteId, long categoryId)
    {
        // A site or category id of zero or less leaves that side of the links open.
        var links = await EntityStore.ListAsync<OSiteProductCategoryAssociation>(a => (siteId <= 0 || a.SiteId == siteId) &&
            (categoryId <= 0 || a.EntityCategoryId == categoryId));
        // Site categories are navigation items, keyed here by id.
        var categories = (await EntityStore.ListAsync<OSiteNavigationItem>()).ToDictionary(c => c.Id);
        // A product can have several default pictures. Say variants 5 and 3 both have one: sorting
        // by ProductVariantId first lets DistinctBy keep the picture of variant 3.
        var pictures = (await EntityStore.ListAsync<ProductPicture>(x => x.IsDefaultPicture)).OrderBy(x => x.ProductVariantId)
            .DistinctBy(x => x.ProductId).ToDictionary(x => x.ProductId, x => x.FileItemId);
        var fileIds = pictures.Values.ToHashSet();
        var files = (await EntityStore.ListAsync<FileItem>(f => fileIds.Contains(f.Id))).ToDictionary(f => f.Id);
        // With neither a site nor a category, every product that passes the filter is included.
        // Otherwise a product needs at least one of the loaded links.
        return (await EntityStore.ListAsync<Product>(p => filter(p) && (siteId <= 0 && categoryId <= 0 || links.Any(a => a.EntityId == p.Id))))
            .Select(p =>
            {
                // The JSON round trip copies the product's fields into the view wherever the
                // property names match.
                var siteProduct = p.JsonSerialize().JsonDeserialize<OSiteProduct>();
                // This is the requested id, so 0 when listing across all sites.
                siteProduct.SiteId = siteId;
                // A product without a default picture gets 0 here.
                siteProduct.DefaultPictureFileItemId = pictures.GetValueOrDefault(p.Id);
                if (files.TryGetValue(siteProduct.DefaultPictureFileItemId, out var file))
                    (siteProduct.DefaultPictureDirectAccessPath, siteProduct.DefaultPictureDirectAccessDomain) = (file.DirectAccessPath, file.DirectAccessDomain);
                // Adds only categories that this product is linked to and that still exist as
                // navigation items.
                siteProduct.AssociatedSiteProductCategories.AddRange(links.Where(a => a.EntityId == p.Id && categories.ContainsKey(a.EntityCategoryId))
                    .Select(a => categories[a.EntityCategoryId]));
                return siteProduct;
            }).ToList();
    }

    /// <summary>The products of the site (any site: all products), by category, product, variant and name.</summary>
    public static async Task<OSiteProductCollection> GetSiteProductsAsync(SiteProductSearchQuery query)
    {
        query ??= new SiteProductSearchQuery();
        // The variant filter uses the variant's product id. A missing variant gives -1, which no
        // positive product id equals. A value of 0 means no variant filter.
        var variantProductId = query.ProductVariantId > 0 ? (await EntityStore.GetAsync<ProductVariant>(query.ProductVariantId))?.ProductId ?? -1 : 0;
        return (await SiteProductsAsync(p => (query.ProductId <= 0 || p.Id == query.ProductId) && (variantProductId == 0 || p.Id == variantProductId) &&
                p.Name.MatchesKeywords(query.NameKeywords), query.SiteId, query.SiteProductCategoryId))
            .OrderBy(p => p.Name).Page<OSiteProduct, OSiteProductCollection>(query.PageIndex, query.PageSize);
    }

    /// <summary>
    /// With siteId 0, the product is found on any site. Returns null when it is not there.
    /// </summary>
    public static async Task<OSiteProduct> GetSiteProductAsync(long entityId, long siteId, bool rebuildCache) =>
        (await GetSiteProductsAsync(new SiteProductSearchQuery { ProductId = entityId, SiteId = siteId })).FirstOrDefault();

    /// <summary>Puts the products of the product category (else those given) in the site category; returns them.</summary>
    public static async Task<OSiteProductCollection> ImportProductsAsync(long siteId, long siteProductCategoryId, long productCategoryId, long[] productIds)
    {
        // A product category takes precedence over productIds. Only ids of products that exist go
        // on.
        var ids = productCategoryId > 0
            ? (await EntityStore.ListAsync<Product>(p => p.ProductCategoryId == productCategoryId)).Select(p => p.Id).ToArray()
            : (await EntityStore.ListAsync<Product>(p => productIds.Contains(p.Id))).Select(p => p.Id).ToArray();
        // Each product goes through UpdateSiteProductCategoryAssociationAsync, which returns an
        // existing link as is. Importing twice therefore adds no duplicates.
        foreach (var id in ids)
            await UpdateSiteProductCategoryAssociationAsync(new OSiteProductCategoryAssociation { SiteId = siteId, EntityId = id, EntityCategoryId = siteProductCategoryId });
        // Returns the imported products as that site category shows them.
        return (await SiteProductsAsync(p => ids.Contains(p.Id), siteId, siteProductCategoryId)).ToCollection<OSiteProduct, OSiteProductCollection>();
    }

    /// <summary>
    /// Removes the links of these products in that category on any site. Returns true only if at
    /// least one link was removed.
    /// </summary>
    public static async Task<bool> DetachProductsAsync(long siteProductCategoryId, long[] productIds) =>
        await EntityStore.DeleteManyAsync<OSiteProductCategoryAssociation>((await EntityStore.ListAsync<OSiteProductCategoryAssociation>(a =>
            a.EntityCategoryId == siteProductCategoryId && productIds.Contains(a.EntityId))).Select(a => a.Id)) > 0;

    /// <summary>Links the product to the site category once (the site is the category item's when not given).</summary>
    public static async Task<OSiteProductCategoryAssociation> UpdateSiteProductCategoryAssociationAsync(OSiteProductCategoryAssociation association)
    {
        // A missing site id is taken from the category's navigation item, or becomes 0 when that
        // item is missing.
        if (association.SiteId <= 0) association.SiteId = (await EntityStore.GetAsync<OSiteNavigationItem>(association.EntityCategoryId))?.SiteId ?? 0;
        // An existing link is matched by product and category only. It is returned unchanged, so
        // the site id set above is not saved in that case.
        return (await EntityStore.ListAsync<OSiteProductCategoryAssociation>(a => a.EntityId == association.EntityId &&
                   a.EntityCategoryId == association.EntityCategoryId)).FirstOrDefault() ?? await EntityStore.InsertAsync(association);
    }

    public static async Task<bool> CreateViewHistoryAsync(OSiteProductViewHistory view)
    {
        // The view time comes from the server, replacing any value the caller set.
        view.ViewedOnUtc = DateTime.UtcNow;
        // Returns true when the inserted row got a positive id.
        return (await EntityStore.InsertAsync(view)).Id > 0;
    }

    /// <summary>The products the account's viewers (the user or fingerprint, when given) viewed in the range, the latest first.</summary>
    public static async Task<ViewedOSiteProductCollection> GetViewHistorySiteProductsAsync(SiteProductViewHistorySearchQuery query)
    {
        // Both ends of the range are inclusive. Distinct leaves each product once, placed by its
        // latest view in the range.
        var views = (await EntityStore.ListAsync<OSiteProductViewHistory>(v => v.AccountId == query.AccountId &&
                (query.UserId <= 0 || v.UserId == query.UserId) && (query.ClientFingerprint.IsNullOrEmpty() || v.ClientFingerprint == query.ClientFingerprint) &&
                v.ViewedOnUtc >= query.ViewHistoryFromUtc && v.ViewedOnUtc <= query.ViewHistoryToUtc))
            .OrderByDescending(v => v.ViewedOnUtc).Select(v => v.ProductId).Distinct().ToList();
        // Passing 0 for both site and category means products are not limited to any site.
        var products = (await SiteProductsAsync(p => views.Contains(p.Id), 0, 0)).ToDictionary(p => p.Id);
        // Keeps the order of the views. Products no longer found are dropped.
        return views.Where(products.ContainsKey).Select(id => products[id]).ToCollection<OSiteProduct, ViewedOSiteProductCollection>();
    }

    /// <summary>The account's attribute values (product field values) of the site's products that match the query.</summary>
    public static async Task<EntityFieldValueCollection> GetSiteProductAttributeValuesByQueryAsync(long accountId, long siteId, SiteProductSearchQuery query)
    {
        // The caller's query object is changed: its SiteId is overwritten.
        query ??= new SiteProductSearchQuery();
        query.SiteId = siteId;
        // The query's paging applies, so only the values of the returned page's products are read.
        var ids = (await GetSiteProductsAsync(query)).Select(p => p.Id).ToHashSet();
        // Only field values of type Product for this account are returned.
        return (await EntityStore.ListAsync<EntityFieldValue>(v => v.EntityType == EntityType.Product && v.AccountId == accountId && ids.Contains(v.EntityId)))
            .ToCollection<EntityFieldValue, EntityFieldValueCollection>();
    }

    /// <summary>Products of the same site categories (related), then those its viewers also viewed (auto); never the product itself.</summary>
    public static async Task<OSiteProductCollection> GetSiteProductRecommendationAsync(int pageIndex, int pageSize, long accountId, long productId,
        long productVariantId, long siteId, bool includeRelatedProduct, bool includeAutoRecommendation)
    {
        // Ids from both sources collect here, duplicates included, until the clean-up below.
        var ids = new List<long>();
        if (includeRelatedProduct)
        {
            // Takes the links of the site, or of every site when siteId is zero or less.
            var links = await EntityStore.ListAsync<OSiteProductCategoryAssociation>(a => siteId <= 0 || a.SiteId == siteId);
            // These are the categories this product is linked to.
            var categories = links.Where(a => a.EntityId == productId).Select(a => a.EntityCategoryId).ToHashSet();
            // Adds every product in those categories, the product itself included. It is removed
            // below.
            ids.AddRange(links.Where(a => categories.Contains(a.EntityCategoryId)).Select(a => a.EntityId));
        }

        if (includeAutoRecommendation)
        {
            // Takes the account's views from any time, or every account's views when accountId is
            // zero or less.
            var views = await EntityStore.ListAsync<OSiteProductViewHistory>(v => accountId <= 0 || v.AccountId == accountId);
            // The viewer key is the user id with a "u" prefix, else the fingerprint, else the
            // cookie id.
            string Viewer(OSiteProductViewHistory v) => v.UserId > 0 ? $"u{v.UserId}" : v.ClientFingerprint ?? v.CookieId;
            // Keeps the viewers of this product. Views without any key are dropped.
            var viewers = views.Where(v => v.ProductId == productId).Select(Viewer).Where(v => v != null).ToHashSet();
            // Adds each product those viewers viewed, once per view.
            ids.AddRange(views.Where(v => viewers.Contains(Viewer(v))).Select(v => v.ProductId));
        }

        // Drops the product itself and repeats, keeping first positions. Related products
        // therefore come before automatic ones.
        ids = ids.Where(id => id != productId).Distinct().ToList();
        // With a site given, candidates that are not on it drop out.
        var products = (await SiteProductsAsync(p => ids.Contains(p.Id), siteId, 0)).ToDictionary(p => p.Id);
        // Keeps the collected order rather than sorting, then pages.
        return ids.Where(products.ContainsKey).Select(id => products[id]).Page<OSiteProduct, OSiteProductCollection>(pageIndex, pageSize);
    }

    /// <summary>Saves the product's name and description and its site route's URL and meta texts.</summary>
    public static async Task<bool> UpdateSiteProductAndRoute(OSiteProductAndRoute model)
    {
        // A product that is not found gives false, and nothing is written.
        var product = await EntityStore.GetAsync<Product>(model?.EntityId ?? 0);
        if (product == null) return false;
        // A null field keeps the stored value; an empty string overwrites it.
        product.Name = model.Name ?? product.Name;
        product.ShortDescription = model.ShortDescription ?? product.ShortDescription;
        await EntityStore.UpdateAsync(product);
        // Updates each product route of that site.
        foreach (var route in await EntityStore.ListAsync<OSiteRoute>(r => r.SiteId == model.SiteId && r.ProductId == model.EntityId &&
                     r.SiteContentType == OSiteContentType.Product))
        {
            route.UrlExpression = model.UrlExpression ?? route.UrlExpression;
            route.MetaTitle = model.MetaTitle ?? route.MetaTitle;
            route.MetaDescription = model.MetaDescription ?? route.MetaDescription;
            route.MetaKeywords = model.MetaKeywords ?? route.MetaKeywords;
            await EntityStore.UpdateAsync(route);
        }

        // Returns true even when the site has no route for the product.
        return true;
    }
}
