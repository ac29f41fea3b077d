/*
 * Checks arguments and existence for product operations, then hands the work to ProductCommand,
 * ProductVariantCommand and the measure unit, tier price, variant and entity field managers. A bad
 * id or a missing row gives null, false or an empty collection. The two clone methods load a
 * source through GetProductAsync and copy it with a JSON round trip. They clear its id so
 * CreateProductAsync accepts it, then copy the child rows one step after another, carrying a
 * single success flag that stops later creates once one fails. GetProductsAsync and
 * GetProductAsync lay variant details over products when a variant search or a variant id applies.
 */
using TorroZo.Common;
using TorroZo.Common.Entities;
using TorroZo.Common.Inventory;
using TorroZo.Common.Products;
using TorroZo.Common.Products.Reports;
using TorroZo.Data.Entities;
using TorroZo.Data.Products;
using TorroZo.Logging;
using TorroZo.Web;
using System;
using System.Linq;
using System.Threading.Tasks;
using TorroZo.Common.Extensions;
using TorroZo.Core.Entities;
using TorroZo.Core.Inventory;

namespace TorroZo.Core.Products;

public static class ProductManager
{
    /// <summary>
    /// Only products that are non-null and have Id 0 are created; a product with any id gives null
    /// without calling ProductCommand, which is why both clone methods reset Id first. updateStatus
    /// is passed through unchanged.
    /// </summary>
    public static async Task<Product> CreateProductAsync(Product product, bool updateStatus = false)
    {
        if (product == null || product.Id != 0)
        {
            return null;
        }

        return await ProductCommand.CreateProductAsync(product, updateStatus);
    }

    /// <summary>
    /// Clones a product together with its extra measure units, attributes and attribute values. It
    /// returns the reloaded clone, or null if any step fails. Steps that succeeded before a failure
    /// are not rolled back. The clone belongs to ownerAccountId.
    /// </summary>
    public static async Task<Product> CloneProductAsync(long productId, long ownerAccountId)
    {
        // A non-positive id skips everything and ends in the null at the bottom.
        if (productId > 0)
        {
            var product = await GetProductAsync(productId);
            // Cloning needs the loaded product to match the requested id and be Active or Draft; a
            // null result, an id mismatch or any other status leaves success false.
            var success = product?.Id == productId
                          && new[] { EntityStatus.Active, EntityStatus.Draft }.Contains(product.Status);
            if (success)
            {
                // The JSON round trip gives a separate object, so the fields reset below do not
                // touch the loaded source, and every serialized property not reset is carried over
                // as is.
                var newProduct = product.JsonSerialize()
                    .JsonDeserialize<Product>();
                newProduct.Id = 0;
                newProduct.AccountId = ownerAccountId;
                newProduct.CreatedOnUtc = DateTime.UtcNow;
                newProduct.UpdatedOnUtc = DateTime.UtcNow;
                // A clone of a specification template becomes an ordinary product that keeps the
                // template's id in SpecificationTemplateEntityId.
                if (product.IsSpecificationTemplate)
                {
                    newProduct.IsSpecificationTemplate = false;
                    newProduct.SpecificationTemplateEntityId = product.Id;
                }

                newProduct = await CreateProductAsync(newProduct);

                if (success && newProduct?.Id > 0)
                {
                    // If the source has no measure units at all, success turns false even though
                    // the clone product row already exists.
                    var units = await ProductMeasureUnitManager.GetUnitsAsync(0, 0,
                        productId);
                    success = success && units?.Count() > 0;
                    if (success)
                    {
                        // Every unit except the source's base measure unit is recreated on the
                        // clone with the same unit id and VolumeToBaseUnit.
                        var otherMeasureUnits = units
                            ?.Where(item => item.Id != product.BaseMeasureUnit?.Id);
                        if (otherMeasureUnits != null && otherMeasureUnits.Count() > 0)
                        {
                            foreach (var unit in otherMeasureUnits)
                            {
                                // After the first failed create the remaining units are not
                                // created, though the loop still runs to its end.
                                if (success)
                                {
                                    success = (await ProductMeasureUnitManager
                                            .CreateUnitAsync(newProduct.Id, unit.Id, unit.VolumeToBaseUnit))
                                        ?.Id > 0;
                                }
                            }
                        }
                    }

                    var attributes = await GetProductAttributesAsync(productId, true);
                    // DistinctBy drops repeated value ids, so ids 5, 5 and 7 count as two values
                    // in the completeness check further down.
                    var attributeValues =
                        (await GetProductAttributeValuesAsync(productId, skipCache: true)).DistinctBy(item => item.Id);
                    var newAttributes = new EntityFieldCollection();
                    var newAttributeValues = new EntityFieldValueCollection();
                    var attributeGroups = new EntityFieldGroupCollection();
                    var attributeGroupIds = attributes?.Where(item => item.FieldGroupId > 0);
                    if (attributeGroups?.Count > 0)
                    {
                        foreach (var group in attributeGroups)
                        {
                            if (attributeGroups.Count(c => c.Name.Equals(group.Name,
                                    StringComparison.CurrentCultureIgnoreCase)) <= 0)
                            {
                                var newGroup = group.JsonSerialize().JsonDeserialize<EntityFieldGroup>();
                                newGroup.Id = 0;
                                newGroup.EntityId = newProduct.Id;
                                newGroup.ClonedFromGroupId = group.Id;
                                newGroup = await EntityFieldGroupManager.CreateGroupAsync(newGroup);
                                success = success && newGroup?.Id > 0;
                                if (success)
                                {
                                    attributeGroups.Add(newGroup);
                                }
                            }
                        }
                    }

                    // Each attribute is copied by JSON, detached from its id, tied to the clone
                    // and its account, and keeps the source id in ClonedFromFieldId.
                    if (attributes?.Count > 0)
                    {
                        foreach (var attribute in attributes)
                        {
                            var newAttribute = attribute.JsonSerialize().JsonDeserialize<EntityField>();
                            newAttribute.Id = 0;
                            newAttribute.EntityId = newProduct.Id;
                            newAttribute.ClonedFromFieldId = attribute.Id;
                            newAttribute.AccountId = newProduct.AccountId;
                            // CreateFieldAsync runs for every attribute even after an earlier
                            // failure; only the collecting of the new field and its values depends
                            // on success.
                            newAttribute = await EntityFieldManager.CreateFieldAsync(newAttribute);
                            success = success && newAttribute?.Id > 0;
                            if (success)
                            {
                                newAttributes.Add(newAttribute);
                                // Values are matched to the source attribute by EntityFieldId and
                                // re-pointed at the new field and product, then only gathered;
                                // nothing is saved until the batch below.
                                var attrValues = attributeValues?
                                    .Where(item => item.EntityFieldId == attribute.Id);
                                if (attrValues != null && attrValues.Count() > 0)
                                {
                                    foreach (var attrValue in attrValues)
                                    {
                                        var newValue = attrValue.JsonSerialize().JsonDeserialize<EntityFieldValue>();
                                        newValue.Id = 0;
                                        newValue.EntityId = newProduct.Id;
                                        newValue.EntityFieldId = newAttribute.Id;
                                        newValue.ClonedFromValueId = attrValue.Id;
                                        newValue.AccountId = newProduct.AccountId;
                                        newAttributeValues.Add(newValue);
                                    }
                                }
                            }
                        }

                        // The batch is saved only when every unique source value got a copy. With
                        // three unique values of which only two belong to a listed attribute, the
                        // counts are 2 and 3, so nothing is saved and success is left as it was.
                        if (success
                            && attributeValues?.Count() > 0
                            && newAttributeValues?.Count == attributeValues.Count())
                        {
                            // The update has to return as many values as were sent; a null or
                            // shorter result fails the clone.
                            success = success &&
                                      (await EntityFieldValueManager.UpdateValuesAsync(newAttributeValues))?.Count ==
                                      newAttributeValues.Count;
                        }
                    }

                    if (success)
                    {
                        // The clone is read again by id alone, so no variant details are overlaid
                        // on it.
                        return await GetProductAsync(newProduct.Id);
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Works like CloneProductAsync, but the clone keeps the source's AccountId. It does not
    /// require measure units, and it also copies tier prices and variants. It gives null on any
    /// failure and does not remove rows it has already created.
    /// </summary>
    public static async Task<Product> CloneProduct(long productId)
    {
        if (productId > 0)
        {
            var product = await GetProductAsync(productId);
            var success = product?.Id == productId
                          && new[] { EntityStatus.Active, EntityStatus.Draft }.Contains(product.Status);

            if (success)
            {
                var newProduct = product.JsonSerialize()
                    .JsonDeserialize<Product>();
                
                newProduct.Id = 0;
                newProduct.CreatedOnUtc = DateTime.UtcNow;
                newProduct.UpdatedOnUtc = DateTime.UtcNow;
                // The template flag is cleared every time, and SpecificationTemplateEntityId keeps
                // whatever the JSON copy brought over.
                newProduct.IsSpecificationTemplate = false;
                
                newProduct = await CreateProductAsync(newProduct);

                success = success && newProduct?.Id > 0;
                if (success)
                {
                    // An empty or null unit list simply skips this step rather than failing the
                    // clone.
                    var units = await ProductMeasureUnitManager.GetUnitsAsync(0, 0, productId);
                    var otherMeasureUnits = units?.Where(item => item.Id != product.BaseMeasureUnit?.Id);
                    if (otherMeasureUnits != null && otherMeasureUnits.Count() > 0)
                    {
                        foreach (var unit in otherMeasureUnits)
                        {
                            if (success)
                            {
                                success = (await ProductMeasureUnitManager
                                        .CreateUnitAsync(newProduct.Id, unit.Id, unit.VolumeToBaseUnit))
                                    ?.Id > 0;
                            }
                        }
                    }

                    // The source's Active tier prices are loaded once. Product-level prices
                    // (ProductVariantId 0) other than CurrentUnitPrice are copied here, and
                    // variant prices are copied later inside the variant loop using the same list.
                    var tierPrices = await TierPriceManager.GetTierPricesAsync(0, 0,
                        productId: productId,
                        status: EntityStatus.Active);
                    var priceTiers = tierPrices?
                        .Where(p => p.Id != product.CurrentUnitPrice?.Id && p.ProductVariantId == 0)
                        .ToList();
                    if (priceTiers != null && priceTiers.Count() > 0)
                    {
                        foreach (var price in priceTiers)
                        {
                            // The loaded price objects are re-pointed at the clone in place before
                            // CreateTierPriceAsync, and ProductId is set even when success is
                            // already false.
                            price.ProductId = newProduct.Id;
                            if (success)
                            {
                                success = (await TierPriceManager.CreateTierPriceAsync(price))?.Id > 0;
                            }
                        }
                    }

                    var attributes = await GetProductAttributesAsync(productId, true);
                    // These values are not deduplicated as a whole. Instead, each attribute's
                    // share is deduplicated when copied, and the count check deduplicates again,
                    // so the two sides compare unique ids.
                    var attributeValues =
                        await GetProductAttributeValuesAsync(productId, skipCache: true);
                    var newAttributes = new EntityFieldCollection();
                    var newAttributeValues = new EntityFieldValueCollection();
                    var attributeGroups = new EntityFieldGroupCollection();
                    var attributeGroupIds = attributes?.Where(item => item.FieldGroupId > 0);
                    if (attributeGroups?.Count > 0)
                    {
                        foreach (var group in attributeGroups)
                        {
                            if (attributeGroups.Count(c => c.Name.Equals(group.Name,
                                    StringComparison.CurrentCultureIgnoreCase)) <= 0)
                            {
                                var newGroup = group.JsonSerialize().JsonDeserialize<EntityFieldGroup>();
                                newGroup.Id = 0;
                                newGroup.EntityId = newProduct.Id;
                                newGroup.ClonedFromGroupId = group.Id;
                                newGroup = await EntityFieldGroupManager.CreateGroupAsync(newGroup);
                                success = success && newGroup?.Id > 0;
                                if (success)
                                {
                                    attributeGroups.Add(newGroup);
                                }
                            }
                        }
                    }

                    if (attributes?.Count > 0)
                    {
                        foreach (var attribute in attributes)
                        {
                            var newAttribute = attribute.JsonSerialize().JsonDeserialize<EntityField>();
                            newAttribute.Id = 0;
                            newAttribute.EntityId = newProduct.Id;
                            newAttribute.ClonedFromFieldId = attribute.Id;
                            // AccountId is not reset here, so each copied field keeps the account
                            // carried over by the JSON copy.
                            newAttribute = await EntityFieldManager.CreateFieldAsync(newAttribute);
                            success = success && newAttribute?.Id > 0;
                            if (success)
                            {
                                newAttributes.Add(newAttribute);
                                var attrValues = attributeValues?
                                    .Where(item => item.EntityFieldId == attribute.Id).DistinctBy(item => item.Id);
                                if (attrValues != null && attrValues.Count() > 0)
                                {
                                    foreach (var attrValue in attrValues)
                                    {
                                        var newValue = attrValue.JsonSerialize().JsonDeserialize<EntityFieldValue>();
                                        newValue.Id = 0;
                                        newValue.EntityId = newProduct.Id;
                                        newValue.EntityFieldId = newAttribute.Id;
                                        newValue.ClonedFromValueId = attrValue.Id;
                                        newAttributeValues.Add(newValue);
                                    }
                                }
                            }
                        }

                        if (success
                            && attributeValues?.Count() > 0
                            && newAttributeValues?.Count == attributeValues.DistinctBy(item => item.Id).Count())
                        {
                            success = success &&
                                      (await EntityFieldValueManager.UpdateValuesAsync(newAttributeValues))?.Count ==
                                      newAttributeValues.Count;
                        }
                    }

                    /* Now Cloning the Variants previously created */
                    var variantQuery = new ProductVariantQuery();
                    // Active and Draft variants of the source are read past the cache so that
                    // freshly stored data is used.
                    variantQuery.ProductId = productId;
                    variantQuery.Statuses = [EntityStatus.Active, EntityStatus.Draft];
                    variantQuery.SkipCache = true;
                    var variants = await ProductVariantManager.GetVariantsAsync(variantQuery);
                    if (variants != null && variants.Count() > 0)
                    {
                        foreach (var variation in variants)
                        {
                            // The source variant id is saved before the object is changed and
                            // passed to CreateVariantAsync, because the price lookup below matches
                            // on it.
                            var originalVariantId = variation.Id;
                            // These are the ids of source values tied to this variant, and below,
                            // the Id of each collected copy whose ClonedFromValueId is among them;
                            // these ids go to CreateVariantAsync.
                            var sourceValueIds = attributeValues
                                .Where(p => p.ProductVariantId == variation.Id)
                                .Select(p => p.Id)
                                .ToList();
                            var newValueIds = newAttributeValues.Where(p => sourceValueIds.Contains(p.ClonedFromValueId))
                                .Select(p => p.Id)
                                .ToArray();
                            variation.ProductId = newProduct.Id;
                            // The outcome of creating the variant does not change success; when it
                            // returns null, the copied prices get ProductVariantId 0.
                            var newVariation = await ProductVariantManager.CreateVariantAsync(variation, newValueIds);

                            /* Now Cloning the Variant Prices created previously */
                            var priceTier = tierPrices?
                                .Where(p => p.ProductVariantId == originalVariantId);
                            // This filter is non-null whenever tierPrices is, and a variant
                            // without prices just loops zero times.
                            if (priceTier != null)
                            {
                                foreach (var price in priceTier)
                                {
                                    price.ProductId = newProduct.Id;
                                    price.ProductVariantId = newVariation?.Id ?? 0;
                                    if (success)
                                    {
                                        success = (await TierPriceManager.CreateTierPriceAsync(price))?.Id > 0;
                                    }
                                }
                            }
                            /* Variant Prices Cloning Completed */
                        }
                    }
                    /* Variant Cloning Completed */
                }

                // Any step that set success to false ends here with null.
                if (success)
                {
                    return await GetProductAsync(newProduct.Id);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Updates only when the id is positive and ProductCommand finds a stored row with that id;
    /// otherwise it returns null without writing. Both flags are passed through.
    /// </summary>
    public static async Task<Product> UpdateProductAsync(Product product, bool updateTimestamp = true,
        bool updateStatus = false)
    {
        if (!(product?.Id > 0))
        {
            return null;
        }

        var existingProduct =
            await ProductCommand.GetProductAsync(product.Id);
        // This is true only when the stored product has a positive id.
        if (!((existingProduct?.Id ?? 0) <= 0))
        {
            return await ProductCommand.UpdateProductAsync(product, updateTimestamp, updateStatus);
        }

        return null;
    }

    /// <summary>
    /// When UniqueProductOrVariantSearch is set and NameKeywords is not empty, the keywords are
    /// matched as a barcode or SKU against Active variants, using the same page and account. The
    /// normal product query is then kept to products owning a match, giving one entry per variant.
    /// If no variant or no product matches, the plain product query is returned instead.
    /// </summary>
    public static async Task<ProductCollection> GetProductsAsync(ProductQuery filters)
    {
        if (filters?.UniqueProductOrVariantSearch == true && filters.NameKeywords.IsNotNullOrEmpty())
        {
            var variantQuery = new ProductVariantQuery();
            variantQuery.PageIndex = filters.PageIndex;
            variantQuery.PageSize = filters.PageSize;
            variantQuery.BarcodeOrSku = filters.NameKeywords;
            variantQuery.AccountId = filters.AccountId;
            variantQuery.Statuses = [EntityStatus.Active];
            var variants = await ProductVariantCommand.GetVariantsAsync(variantQuery);
            if (variants?.Count > 0)
            {
                // The product query still uses the original filters, so a variant whose product is
                // not in that result is left out. With variants A and B of product 10 and C of
                // product 11 that is not returned, the result holds two copies of product 10.
                var products = (await ProductCommand.GetProductsAsync(filters))
                    ?.Where(item => variants.Count(v => v.ProductId == item.Id) > 0)
                    .ToList();
                if (products?.Count > 0)
                {
                    var result = new ProductCollection();
                    foreach (var variant in variants)
                    {
                        // A product with several matching variants appears once for each of them,
                        // each entry a copy of the product filled with its own variant's details.
                        var product = products.FirstOrDefault(item => item.Id == variant.ProductId)
                            ?.JsonSerialize().JsonDeserialize<Product>();
                        if (product != null && product.Id > 0)
                        {
                            product.AssignVariantDetails(variant);
                            result.Add(product);
                        }
                    }

                    return result;
                }
            }
        }

        return await ProductCommand.GetProductsAsync(filters);
    }

    /// <summary>
    /// The product must exist before its status is changed; a missing row gives false without an
    /// update.
    /// </summary>
    public static async Task<bool> UpdateProductStatusAsync(long productId, EntityStatus newStatus)
    {
        if (productId <= 0)
        {
            return false;
        }

        var product = await ProductCommand.GetProductAsync(productId);
        if (!(product?.Id > 0))
        {
            return false;
        }

        return await ProductCommand.UpdateProductStatusAsync(productId, newStatus);
    }

    /// <summary>
    /// Unlike the single-id overload, ids are not checked for existence beforehand. A null or empty
    /// array gives false, and a false from ProductCommand is returned at once.
    /// </summary>
    public static async Task<bool> UpdateProductStatusAsync(long[] productIds, EntityStatus newStatus)
    {
        if (productIds == null || productIds.Length == 0)
        {
            return false;
        }

        var result = await ProductCommand.UpdateProductStatusAsync(productIds, newStatus);
        if (!result)
        {
            return result;
        }

        foreach (var productId in productIds)
        {
            await ProductCommand.GetProductAsync(productId);
        }

        return result;
    }

    /// <summary>
    /// The base product is returned unchanged when variantId is not positive, when no product is
    /// found, or when variantId is the default variant's id. Otherwise the variant's details are
    /// laid over the product, but only if the variant loads with exactly that id.
    /// </summary>
    public static async Task<Product> GetProductAsync(long productId, long variantId = 0)
    {
        Product product = null;
        if (productId <= 0)
        {
            return product;
        }

        product = await ProductCommand.GetProductAsync(productId: productId);
        if (variantId <= 0 || !(product?.Id > 0) || product.DefaultVariant?.Id == variantId)
        {
            return product;
        }

        var variant = await ProductVariantManager.GetVariantAsync(variantId: variantId);
        if (variant?.Id != variantId)
        {
            return product;
        }

        product.AssignVariantDetails(variant);
        return product;
    }

    /// <summary>
    /// With no variant and a positive productId the values are read by product. Any positive
    /// variantId reads by product and variant even when productId is 0. When both are non-positive,
    /// an empty collection is returned without a query.
    /// </summary>
    public static Task<ProductAttributeValueCollection> GetProductAttributeValuesAsync(
        long productId = 0, long variantId = 0, bool skipCache = false)
    {
        switch (variantId)
        {
            case <= 0 when productId > 0:
                return ProductVariantCommand.GetProductAttributeValuesAsync(productId,
                    skipCache: skipCache);
            case > 0:
                return ProductVariantCommand.GetProductAttributeValuesAsync(productId, variantId, skipCache);
        }

        return Task.FromResult(new ProductAttributeValueCollection());
    }

    /// <summary>
    /// Reads the Product-type fields grouped under productId, passing accountId 0; a non-positive
    /// id gives an empty collection without a query.
    /// </summary>
    public static Task<EntityFieldCollection> GetProductAttributesAsync(long productId,
        bool skipCache = false)
    {
        if (productId > 0)
        {
            return EntityFieldManager.GetFieldsAsync(entityType: EntityType.Product,
                accountId: 0, groupEntityId: productId, skipCache: skipCache);
        }

        return Task.FromResult(new EntityFieldCollection());
    }

    /// <summary>
    /// A non-positive account gives a null report without a query; either date bound may be null
    /// and is passed on as is.
    /// </summary>
    public static Task<ProductSummaryReport> GetProductSummaryReportAsync(long accountId, DateTime? dateFrom = null,
        DateTime? to = null)
    {
        if (accountId <= 0)
        {
            return Task.FromResult<ProductSummaryReport>(null);
        }

        return ProductCommand.GetProductSummaryReportAsync(accountId, dateFrom, to);
    }

    /// <summary>
    /// Bad input gives false without a call; the single sortOrder is passed along with the whole id
    /// array.
    /// </summary>
    public static Task<bool> UpdateProductSortingAsync(long accountId, long[] productIds, long sortOrder)
    {
        if (accountId <= 0 || productIds == null || productIds.Length == 0)
        {
            return Task.FromResult(false);
        }

        return ProductCommand.UpdateProductSortingAsync(accountId, productIds, sortOrder);
    }

    /// <summary>
    /// Only the id's sign is checked here; whether the product exists is left to ProductCommand.
    /// </summary>
    public static Task<bool> UpdateProductStockControlStatusAsync(long productId, bool enableStockControl)
    {
        if (productId <= 0)
        {
            return Task.FromResult(false);
        }

        return ProductCommand.UpdateProductStockControlStatusAsync(productId, enableStockControl);
    }

    /// <summary>
    /// Passes its arguments straight to ProductCommand without checking any of them.
    /// </summary>
    public static Task<bool> TorroZoPromoterAsync(long accountId, long[] productIds, long channelId)
    {
        return ProductCommand.TorroZoPromoterAsync(accountId, productIds, channelId);
    }
}
