/*
 * Validates arguments for product variant reads and writes and passes valid calls on to
 * ProductVariantCommand. Invalid calls get an empty collection, null or false without reaching the
 * data layer. RegenerateVariantsAsync rebuilds a product's variants in several steps. It loads the
 * product with its field values and fields, and builds every combination of field-count values in
 * which no field repeats. It then matches those combinations to existing variants by an MD5
 * checksum of sorted ids, and sends new and unmatched variants to the command in one call.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Products;
using TorroZo.Data.Products;

namespace TorroZo.Core.Products;

public static class ProductVariantManager
{
    public static Task<ProductVariantCollection> GetVariantsAsync(
        ProductVariantQuery filters)
    {
        // A query needs either a positive ProductId or a non-empty BarcodeOrSku; otherwise an
        // empty collection comes back.
        if (filters is null ||
            (filters.ProductId <= 0 && filters.BarcodeOrSku is null or { Length: <= 0 }))
        {
            return Task.FromResult(new ProductVariantCollection());
        }

        // The default is written onto the passed query itself, so the caller's object carries
        // InActive and Active afterwards.
        if (filters.Statuses is not { Length: > 0 })
        {
            filters.Statuses = new[] { EntityStatus.InActive, EntityStatus.Active };
        }

        return ProductVariantCommand.GetVariantsAsync(filters);
    }

    /// <summary>
    /// A non-positive id short-circuits to null; priceGroupId, 0 by default, goes to the command
    /// unchecked.
    /// </summary>
    public static Task<ProductVariant?> GetVariantAsync(long variantId, long priceGroupId = 0)
    {
        if (variantId <= 0)
        {
            return Task.FromResult<ProductVariant?>(null);
        }

        return ProductVariantCommand.GetVariantAsync(variantId, priceGroupId);
    }

    public static Task<ProductVariant?> CreateVariantAsync(ProductVariant variant, long[] attributeValueIds)
    {
        // Creation is refused with null unless the variant names a product, has a name and comes
        // with at least one attribute value id.
        if (variant is null ||
            variant.ProductId <= 0 ||
            variant.Name.IsNullOrEmpty() ||
            attributeValueIds is null or { Length: <= 0 })
        {
            return Task.FromResult<ProductVariant?>(null);
        }

        return ProductVariantCommand.CreateVariantAsync(variant, attributeValueIds);
    }

    public static Task<ProductVariant?> UpdateVariantAsync(ProductVariant? variant, long[]? attributeValueIds = null)
    {
        // Unlike create, the attribute value ids are optional and may reach the command as null,
        // but the variant must already have an Id.
        if (variant is not null &&
            variant.Id > 0 &&
            variant.ProductId > 0 &&
            variant.Name.IsNotNullOrEmpty())
        {
            return ProductVariantCommand.UpdateVariantAsync(variant, attributeValueIds);
        }

        return Task.FromResult<ProductVariant?>(null);
    }

    public static Task<bool> DeleteVariantAsync(long variantId)
    {
        if (variantId <= 0)
        {
            return Task.FromResult(false);
        }

        return ProductVariantCommand.DeleteVariantAsync(variantId);
    }

    public static Task<ProductVariant?> ChangeVariantStatusAsync(long variantId, EntityStatus newStatus)
    {
        // UnDefined is rejected, so this path never sets a variant to that status.
        if (variantId <= 0 || newStatus == EntityStatus.UnDefined)
        {
            return Task.FromResult<ProductVariant?>(null);
        }

        return ProductVariantCommand.ChangeVariantStatusAsync(variantId, newStatus);
    }

    public static Task<ProductVariant?> ForceVariantStockAsync(long variantId, bool forceOutOfStock)
    {
        if (variantId <= 0)
        {
            return Task.FromResult<ProductVariant?>(null);
        }

        return ProductVariantCommand.ForceVariantStockAsync(variantId, forceOutOfStock);
    }

    public static Task<bool> AddVariantAttributeValueAsync(long variantId, long entityFieldValueId)
    {
        // Both ids must be positive; false here means the call never reached the command.
        if (variantId <= 0 || entityFieldValueId <= 0)
        {
            return Task.FromResult(false);
        }

        return ProductVariantCommand.AddVariantAttributeValueAsync(variantId, entityFieldValueId);
    }

    public static Task<bool> DeleteVariantAttributeValueAsync(long variantId, long entityFieldValueId)
    {
        if (variantId <= 0 || entityFieldValueId <= 0)
        {
            return Task.FromResult(false);
        }

        return ProductVariantCommand.DeleteVariantAttributeValueAsync(variantId, entityFieldValueId);
    }

    public static async Task<ProductVariantCollection> RegenerateVariantsAsync(long productId)
    {
        // An empty collection comes back when the id is not positive, the product isn't found, or
        // nothing needs inserting or deleting.
        if (productId > 0)
        {
            Product product = await ProductManager.GetProductAsync(productId);
            // The id comparison covers both a null product and one loaded with a different id.
            if (product?.Id == productId)
            {
                EntityFieldValueCollection entityFieldDefinitionValues =
                    await Entities.EntityFieldValueManager.GetValuesAsync(0, 0,
                        entityType: EntityType.Product,
                        accountId: product.AccountId,
                        entityId: product.Id);

                EntityFieldCollection variantFields =
                    await Entities.EntityFieldManager.GetFieldsAsync(
                        entityType: EntityType.Product,
                        accountId: product.AccountId,
                        groupEntityId: productId);

                // Each pool entry is one candidate variant, a list of values with no two from the
                // same field.
                IEnumerable<List<EntityFieldValue>> variantPool =
                    GenerateVariants(variantFields, entityFieldDefinitionValues);

                ProductAttributeValueCollection variantAssignedValues =
                    await ProductManager.GetProductAttributeValuesAsync(productId);

                // The query uses the statuses defaulted by GetVariantsAsync, so inactive variants
                // are matched as well as active ones.
                ProductVariantCollection existingVariants =
                    await GetVariantsAsync(new ProductVariantQuery()
                    {
                        ProductId = productId,
                        SkipCache = true
                    });

                List<ProductVariant> variantsToDelete = new List<ProductVariant>();

                Dictionary<ProductVariant, long[]?> variantsToInsert = new Dictionary<ProductVariant, long[]?>();
                List<ProductVariant> variantsToKeep = new List<ProductVariant>();
                foreach (ProductVariant variant in existingVariants)
                {
                    // The checksum is the MD5 of the variant's attribute value record ids in
                    // ascending order joined by commas; records 7 and 3 give the MD5 of "3,7". It
                    // replaces whatever checksum the loaded variant had.
                    variant.VariantValueChecksum =
                        EncryptHelper.MD5Encrypt(string.Join(",",
                            variantAssignedValues
                                .Where(item => item.ProductVariantId == variant.Id)
                                .OrderBy(item => item.Id)
                                .Select(item => item.Id)
                        ));

                    // This only queues when the pool has combinations; with an empty pool nothing
                    // is kept, so every existing variant is queued by the pass after the loop.
                    if (variant.VariantValueChecksum.IsNullOrEmpty() && variantPool.Any())
                    {
                        variantsToDelete.Add(variant);
                    }
                }

                foreach (List<EntityFieldValue> variant in variantPool)
                {
                    // Built the same way from sorted value ids, so two lists holding the same
                    // values in any order give the same checksum.
                    string variantChecksum = EncryptHelper.MD5Encrypt(string.Join(",",
                        variant.OrderBy(item => item.Id).Select(item => item.Id).ToList()));

                    ProductVariant? existing = existingVariants.FirstOrDefault(item =>
                        item.VariantValueChecksum.Equals(variantChecksum));

                    // For product "Shirt" with SKU "SH" and values Red and Large, the new name is
                    // "Shirt Red, Large" and the SKU "SH-RED, LARGE"; Trim strips commas only at
                    // the two ends.
                    if (existing is null || existing.Id <= 0)
                    {
                        string joinedValues = string.Join(", ", variant.Select(item => item.GetDisplayName()));
                        ProductVariant newVariant = new ProductVariant()
                        {
                            Name = product.Name + " " + (joinedValues),
                            Status = EntityStatus.Active,
                            ProductId = productId,
                            Sku = (product.Sku + "-" + (joinedValues?.ToUpper())).Trim(','),
                            CreatedOnUtc = DateTime.UtcNow,
                            VariantValueChecksum = variantChecksum
                        };

                        // The sorted value ids travel with the new variant as the attribute values
                        // to attach.
                        variantsToInsert.Add(newVariant,
                            variant.OrderBy(item => item.Id).Select(item => item.Id).ToArray());
                    }
                    else
                    {
                        variantsToKeep.Add(existing);
                    }
                }

                //for anyone left in "existingVariants" after checking that were not part of variantsToKeep, place them in the list to deteled
                existingVariants
                    .Where(item => variantsToKeep.Count(v => v.Id == item.Id) <= 0)
                    .ToList()
                    .ForEach(item => variantsToDelete.Add(item));

                // When every combination matches an existing variant, the result is an empty
                // collection, not the current variants.
                if (variantsToInsert.Any() || variantsToDelete.Any())
                {
                    return await ProductVariantCommand.RegenerateVariantsAsync(
                        productId, variantsToInsert, variantsToDelete);
                }
            }
        }
        
        return new ProductVariantCollection();
    }

    /// <summary>
    /// Null or empty input yields an empty pool. For fields Color and Size and values Red, Blue
    /// (Color) and S (Size), the raw pairs are Red+Blue, Red+S and Blue+S. Red+Blue shares a field
    /// and is dropped, leaving two variants.
    /// </summary>
    private static IEnumerable<List<EntityFieldValue>> GenerateVariants(
        IEnumerable<EntityField>? fields,
        IEnumerable<EntityFieldValue>? values)
    {
        List<List<EntityFieldValue>> variantPool = new();
        if (fields is not null && fields.Count() > 0 && values is not null && values.Count() > 0)
        {
            foreach (List<EntityFieldValue> variantAttributeValues in
                     GenerateRawValueVariants(values, fields.Count()))
            {
                if (variantAttributeValues.Count(item =>
                            variantAttributeValues.Count(v => v.EntityFieldId == item.EntityFieldId) > 1) <=
                        0)
                {
                    variantPool.Add(variantAttributeValues);
                }
            }
        }

        return variantPool;
    }

    /// <summary>
    /// Returns every combination of count items from values in input order, e.g. A, B, C with count
    /// 2 gives AB, AC, BC. When count exceeds the number of values the answer is empty.
    /// </summary>
    private static List<List<EntityFieldValue>> GenerateRawValueVariants(
        IEnumerable<EntityFieldValue> values, int count)
    {
        List<List<EntityFieldValue>> answer = new();
        if (values is not null && values.Count() > 0 && count > 0)
        {
            List<List<EntityFieldValue>> subarray = null;
            List<EntityFieldValue> singleAnswer = null;
            EntityFieldValue first;
            // Each call works on its own copy, so removals here leave the caller's list intact.
            List<EntityFieldValue> valueCopy
                = new(values);

            // Choosing all of the values has exactly one combination, the whole list.
            if (values?.Count() == count && count != 1)
            {
                answer.Add(valueCopy);
                return answer;
            }

            if (count == 1)
            {
                foreach (EntityFieldValue item in valueCopy)
                {
                    singleAnswer = new();
                    singleAnswer.Add(item);
                    answer.Add(singleAnswer);
                }

                return answer;
            }

            // Each pass takes the first remaining value off the copy and prefixes it to every
            // combination of count - 1 drawn from what follows, so no value is reused. For three
            // values and count 2, passes start at A and B only.
            for (int i = 0; i <= values?.Count() - count; i++)
            {
                first = valueCopy[0];
                valueCopy.RemoveAt(0);
                subarray = GenerateRawValueVariants(valueCopy, count - 1);

                for (int j = 0; j < subarray.Count(); j++)
                {
                    singleAnswer = new();
                    singleAnswer.Add(first);
                    singleAnswer.AddRange(subarray[j]);
                    answer.Add(singleAnswer);
                }
            }
        }

        return answer;
    }
}
