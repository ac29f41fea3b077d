/*
 * Adds argument checks and follow-up work around the site-product data command. A single-product
 * lookup takes the first search hit and, when a specific variant was asked for, swaps in that
 * variant's details. An import attaches products to a site category, builds a product route for
 * each imported item, then rebuilds the site cache once. When ids are missing, guard clauses
 * return an empty collection, false, zero or null without calling the command.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorroZo.Common.Entities;
using TorroZo.Common.Products;
using TorroZo.Common.Sites;
using TorroZo.Core.Entities;
using TorroZo.Core.Products;
using TorroZo.Data.Sites;

namespace TorroZo.Core.Sites;

public static class OSiteProductManager
{
    /// <summary>
    /// Returns the first match, or null when nothing matches. If a variant id is given and it
    /// differs from the found product's default variant, that variant is loaded with the query's
    /// price group and copied onto the result. If the lookup returns null or a different id, the
    /// default-variant data stays.
    /// </summary>
    public static async Task<OSiteProduct> GetSiteProductAsync(SiteProductSearchQuery filters)
    {
        var products = await OSiteProductCommand.GetSiteProductsAsync(filters);
        var result = products?.FirstOrDefault();
        if (filters?.ProductVariantId > 0)
        {
            // lets check if required variant is different from default variant in result
            if (result?.Id > 0 && result.DefaultVariant?.Id != filters.ProductVariantId)
            {
                var variant = await ProductVariantManager.GetVariantAsync(filters.ProductVariantId,
                    filters.PriceGroupId);
                if (variant?.Id == filters.ProductVariantId)
                {
                    result.AssignVariantDetails(variant);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Unlike GetSiteProductAsync, returns the whole collection with no variant adjustment.
    /// </summary>
    public static Task<OSiteProductCollection> GetSiteProductsAsync(SiteProductSearchQuery filters)
    {
        return OSiteProductCommand.GetSiteProductsAsync(filters);
    }

    /// <summary>
    /// Returns the count of imported products, or 0 without touching the data layer when either
    /// site id is not positive or when there is neither a product category id nor any product ids.
    /// Example: siteId 5, siteProductCategoryId 9, productCategoryId 0, productIds empty returns 0.
    /// </summary>
    public static async Task<int> ImportProductsAsync(long siteId, long siteProductCategoryId,
        long productCategoryId = 0,
        long[] productIds = null)
    {
        if (siteId <= 0 || siteProductCategoryId <= 0 || (productCategoryId <= 0 && !(productIds?.Length > 0)))
        {
            return 0;
        }

        var result =
            await OSiteProductCommand.ImportProductsAsync(siteId, siteProductCategoryId, productCategoryId, productIds);
        if (result?.Count > 0)
        {
            foreach (var oSiteProduct in result)
            {
                // Joined with ", " into the route's meta keywords in the order name, category
                // names, SKU, barcode.
                List<string> keywords = new List<string>();
                if (oSiteProduct.Name.IsNotNullOrEmpty())
                {
                    keywords.Add(oSiteProduct.Name);
                }

                if (oSiteProduct.AssociatedSiteProductCategories?.Count > 0)
                {
                    keywords.AddRange(oSiteProduct.AssociatedSiteProductCategories.Select(c => c.Name));
                }

                if (oSiteProduct.Sku.IsNotNullOrEmpty())
                {
                    keywords.Add(oSiteProduct.Sku);
                }

                if (oSiteProduct.Barcode.IsNotNullOrEmpty())
                {
                    keywords.Add(oSiteProduct.Barcode);
                }

                // A route failure is logged and skipped so it cannot stop routes for the remaining
                // products; the import itself has already been stored.
                try
                {
                    await OSiteRouteManager.GenerateRouteAsync(siteId,
                        OSiteContentType.Product, oSiteProduct.Name, oSiteProduct.Id,
                        false, null, false, string.Join(", ", keywords), oSiteProduct.ShortDescription,
                        oSiteProduct.Name,
                        entityCategoryId: siteProductCategoryId);
                }
                catch (Exception e)
                {
                    OeCore.LogError(
                        $"An error occurred when generating a route:{e.Message}\n{e.StackTrace}", e);
                }
            }

            // The cache is rebuilt once after all routes rather than per product.
            if (result?.Count > 0)
            {
                await OSiteManager.RebuildSiteCacheAsync(siteId);
            }
        }

        return result?.Count ?? 0;
    }

    public static Task<bool> DetachProductsAsync(long siteProductCategoryId, long[] productIds)
    {
        if (siteProductCategoryId > 0 && productIds?.Length > 0)
        {
            return OSiteProductCommand.DetachProductsAsync(siteProductCategoryId, productIds);
        }

        return Task.FromResult(false);
    }

    public static Task<ViewedOSiteProductCollection> GetViewHistorySiteProductsAsync(
        SiteProductViewHistorySearchQuery filters)
    {
        // Without a positive account id an empty collection comes back. Dates that are not valid
        // SQL dates default to a window of the last 30 days ending now, and these defaults are
        // written into the caller's filters object.
        if (filters?.AccountId > 0)
        {
            if (!filters.ViewHistoryFromUtc.IsValidSqlDateTime())
            {
                filters.ViewHistoryFromUtc = DateTime.UtcNow.AddDays(-30);
            }

            if (!filters.ViewHistoryToUtc.IsValidSqlDateTime())
            {
                filters.ViewHistoryToUtc = DateTime.UtcNow;
            }

            return OSiteProductCommand.GetViewHistorySiteProductsAsync(filters);
        }

        return Task.FromResult(new ViewedOSiteProductCollection());
    }

    public static Task<bool> PopulateViewHistoryAsync(OSiteProductViewHistory viewHistory)
    {
        // && binds tighter than ||, so a record is stored when the product id is positive and
        // either a user or cookie id is present with a positive account id, or a client
        // fingerprint is present on its own.
        if (viewHistory?.ProductId > 0 &&
            ((viewHistory.UserId > 0 || viewHistory.CookieId.IsNotNullOrEmpty()) &&
             viewHistory.AccountId > 0 || viewHistory?.ClientFingerprint.IsNotNullOrEmpty() == true))
        {
            return OSiteProductCommand.CreateViewHistoryAsync(viewHistory);
        }

        return Task.FromResult(false);
    }

    public static Task<EntityFieldValueCollection> GetSiteProductAttributeValuesByQueryAsync(long accountId,
        long siteId,
        SiteProductSearchQuery query)
    {
        if (accountId > 0 && siteId > 0)
        {
            return OSiteProductCommand.GetSiteProductAttributeValuesByQueryAsync(accountId, siteId, query);
        }

        return Task.FromResult(new EntityFieldValueCollection());
    }

    public static Task<OSiteProductCollection> GetSiteProductRecommendationAsync(int pageIndex,
        int pageSize, long accountId, long productId, long productVariantId = 0, long siteId = 0,
        bool includeRelatedProduct = true, bool includeAutoRecommendation = true)
    {
        if (productId > 0)
        {
            return OSiteProductCommand.GetSiteProductRecommendationAsync(pageIndex, pageSize, accountId, productId,
                productVariantId, siteId, includeRelatedProduct, includeAutoRecommendation);
        }

        return Task.FromResult(new OSiteProductCollection());
    }

    public static Task<OSiteProductCategoryAssociation> UpdateSiteProductCategoryAssociationAsync(
        OSiteProductCategoryAssociation association)
    {
        // Returns null instead of throwing when the association or either id is missing.
        if (association == null || association.EntityId <= 0 || association.EntityCategoryId <= 0)
        {
            return Task.FromResult<OSiteProductCategoryAssociation>(null);
        }

        return OSiteProductCommand.UpdateSiteProductCategoryAssociationAsync(association);
    }

    public static async Task<bool> UpdateSiteProductAndRoute(OSiteProductAndRoute productAndRoute)
    {
        bool ret = await OSiteProductCommand.UpdateSiteProductAndRoute(productAndRoute);
        if (ret)
        {
            // The product is fetched with rebuildCache so its cached copy reflects the update; the
            // fetched value is discarded and only the update result is returned.
            _ = await OSiteProductCommand.GetSiteProductAsync(productAndRoute.EntityId, productAndRoute.SiteId, rebuildCache: true);
        }

        return ret;
    }
}
