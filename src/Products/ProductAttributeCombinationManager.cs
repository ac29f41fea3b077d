/*
 * Validates ids and required fields for product attribute combinations before passing reads and
 * writes to ProductAttributeCombinationCommand. When a check fails, it returns an empty
 * collection, null or false instead of calling the command. RegenerateCombinationsAsync loads a
 * product and its attribute values and builds the cross product of those values across fields
 * through the recursive GenerateValueCombinations. It then derives a name, SKU and checksum for
 * each set and hands the whole batch to the command layer in one call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorroZo.Common.Products;
using TorroZo.Data.Products;

namespace TorroZo.Core.Products
{
    public static class ProductAttributeCombinationManager
    {
        #region Retrieve Methods

        /// <summary>
        /// A productId of zero or below yields an empty collection without reaching the command
        /// layer; status defaults to Active unless the caller passes another value or null, which
        /// goes through unchanged.
        /// </summary>
        public static Task<ProductAttributeCombinationCollection> GetCombinationsAsync(int pageIndex, int pageSize, long productId, 
           string barcodeOrSku = null, EntityStatus? status = EntityStatus.Active, long[] combinationValueIds = null)
        {
            if(productId > 0)
            return ProductAttributeCombinationCommand
                .GetCombinationsAsync(pageIndex, pageSize, productId, barcodeOrSku, status, combinationValueIds);

            return Task.FromResult(new ProductAttributeCombinationCollection());
        }

        public static Task<ProductAttributeCombination> GetCombinationAsync(long combinationId)
        {
            // Non-positive ids complete with null and no lookup is made.
            return combinationId > 0 ? ProductAttributeCombinationCommand.GetCombinationAsync(combinationId) :
                        Task.FromResult((ProductAttributeCombination)null);
        }

        #endregion

        #region Modify Methods

        public static Task<ProductAttributeCombination> CreateCombinationAsync(ProductAttributeCombination combination, long[] attributeValueIds)
        {
            // A null combination makes the null-conditional comparison false, so it falls through
            // to null just as a missing product id, empty name or null or empty value id array
            // does.
            if (combination?.ProductId > 0 && combination.Name.IsNotNullOrEmpty()
                                            && attributeValueIds?.Length > 0)
            {
                return ProductAttributeCombinationCommand.CreateCombinationAsync(combination, attributeValueIds);
            }

            return Task.FromResult((ProductAttributeCombination) null);
        }

        public static Task<ProductAttributeCombination> UpdateCombinationAsync(ProductAttributeCombination combination, 
                                                        long[] attributeValueIds = null)
        {
            // Unlike creation, a positive Id is required and attributeValueIds may stay null, in
            // which case null is passed to the command unchanged.
            if(combination?.Id > 0 && combination.ProductId > 0 && combination.Name.IsNotNullOrEmpty())
            {
                return ProductAttributeCombinationCommand.UpdateCombinationAsync(combination, attributeValueIds);
            }

            return Task.FromResult((ProductAttributeCombination)null);
        }

        public static Task<bool> DeleteCombinationAsync(long combinationId)
        {
            return combinationId > 0 ? ProductAttributeCombinationCommand.DeleteCombinationAsync(combinationId)
                                    : Task.FromResult(false);
        }

        public static Task<ProductAttributeCombination> ChangeCombinationStatusAsync(long combinationId, EntityStatus newStatus)
        {
            // EntityStatus.Unknown is refused as a target status and the task completes with null.
            if(combinationId > 0 && newStatus != EntityStatus.Unknown)
            {
                return ProductAttributeCombinationCommand.ChangeCombinationStatusAsync(combinationId, newStatus);
            }

            return Task.FromResult((ProductAttributeCombination)null);
        }

        public static Task<bool> AddAttributeCombinationValueAsync(long combinationId, long entityFieldValueId)
        {
            // Both ids must be positive; otherwise the task completes with false and nothing is
            // added.
            if(combinationId > 0 && entityFieldValueId > 0)
            return ProductAttributeCombinationCommand.AddCombinationAttributeValueAsync(combinationId, entityFieldValueId);

            return Task.FromResult(false);
        }

        public static Task<bool> DeleteCombinationAttributeValueAsync(long combinationId, long entityFieldValueId)
        {
            if(combinationId > 0 && entityFieldValueId > 0)
            return ProductAttributeCombinationCommand.DeleteCombinationAttributeValueAsync(combinationId, entityFieldValueId);

            return Task.FromResult(false);
        }

        #endregion

        #region Logic Centre

        public static async Task<ProductAttributeCombinationCollection> RegenerateCombinationsAsync(long productId)
        {
            if (productId > 0)
            {
                Product product = await ProductManager.GetProductAsync(productId);

                // This comparison also covers a null product, since null?.Id never equals a
                // positive productId.
                if (product?.Id == productId)
                {
                    ProductAttributeValueCollection entityFieldValues =
                        await ProductManager.GetProductAttributeValuesAsync(productId);

                    // With no attribute values the method returns an empty collection and never
                    // calls the command layer, so existing combinations are not touched here.
                    if (entityFieldValues?.Count > 0)
                    {
                        Dictionary<ProductAttributeCombination, long[]> newCombinations = 
                            new Dictionary<ProductAttributeCombination, long[]>();
                        
                        // Collects each distinct EntityFieldId once, in order of first appearance.
                        List<long> entityFieldIds = new List<long>();

                        entityFieldValues?.ForEach(item =>
                        {
                            if (entityFieldIds.Count(fid => fid == item.EntityFieldId) <= 0)
                            {
                                entityFieldIds.Add(item.EntityFieldId);
                            }
                        });

                        if (entityFieldIds.Count > 0)
                        {
                            // The first value's field leads the recursion, so fields are taken in
                            // order of their first appearance in entityFieldValues.
                            List<List<ProductAttributeValue>> aggregatedCombinationValues =
                                GenerateValueCombinations(entityFieldValues, entityFieldValues[0].EntityFieldId);
                            
                            foreach (List<ProductAttributeValue> combinationValues in aggregatedCombinationValues)
                            {
                                // Values in each set run from the last-appearing field to the
                                // first; with Color Red listed before Size S, the set is [S, Red]
                                // and this joins to "S-Red".
                                string concatCombinationValue = string.Join("-",
                                    combinationValues.Select(item => item.GetValue<string>()));
                                
                                // The checksum orders the value ids before joining them, so it
                                // does not depend on the order of the values in the set. Ids 12
                                // and 5 join to "5,12" either way.
                                string combinationChecksum = EncryptHelper.MD5Encrypt(string.Join(",", 
                                    combinationValues.OrderBy(item => item.Id).Select(item => item.Id)));
                                
                                ProductAttributeCombination newCombination = new ProductAttributeCombination()
                                {
                                    Name = product.Name + " " + concatCombinationValue,
                                    Status = EntityStatus.Active,
                                    ProductId = productId,
                                    CombinationSku = (product.Sku + "-" + concatCombinationValue?.ToUpper()).Trim('-'),
                                    CreatedOnUtc = DateTime.UtcNow,
                                    CombinationValueChecksum = combinationChecksum
                                };
                                
                                // Each new combination maps to the ids of its values in set order,
                                // and the whole dictionary goes to the command with the productId.
                                newCombinations.Add(newCombination, 
                                        combinationValues.Select(item => item.Id).ToArray());
                            }

                            return await ProductAttributeCombinationCommand.RegenerateCombinationsAsync(productId, newCombinations);
                        }
                    }
                }
            }

            return new ProductAttributeCombinationCollection();
        }

        /// <summary>
        /// Builds every set that takes one value from each field by pairing each value of the
        /// leading field with every set built recursively from the remaining values. With Red and
        /// Blue for one field and S and M for another, it returns [S,Red], [M,Red], [S,Blue],
        /// [M,Blue]; the count is the product of the per-field value counts.
        /// </summary>
        static List<List<ProductAttributeValue>> GenerateValueCombinations(IEnumerable<ProductAttributeValue> values, long leadingFieldId)
        {
            List<List<ProductAttributeValue>> newValueSets = new List<List<ProductAttributeValue>>();
            
            // A null values argument leaves both lists null, so the method returns an empty list.
            List<ProductAttributeValue> leadingValues = values?.Where(item => item.EntityFieldId == leadingFieldId)
                    .ToList();
                
            List<ProductAttributeValue> otherValues = values?.Where(item => item.EntityFieldId != leadingFieldId)
                    .ToList();

            if (leadingValues?.Count > 0)
            {
                foreach (ProductAttributeValue leadingValue in leadingValues)
                {
                    if(otherValues?.Count > 0)
                    {
                        // The recursion runs again for every leading value so each gets fresh
                        // lists; computing prevSets once outside the loop would make later leading
                        // values append to, and re-add, the same list objects.
                        List<List<ProductAttributeValue>> prevSets =
                            GenerateValueCombinations(otherValues, otherValues[0].EntityFieldId);

                        if (prevSets?.Count > 0)
                        {
                            prevSets.ForEach(vSet =>
                            {
                                vSet.Add(leadingValue);
                                
                                newValueSets.Add(vSet);
                            });
                        }
                        else
                        {
                            newValueSets.Add(new List<ProductAttributeValue>(){leadingValue});
                        }
                    }
                    else
                    {
                        // The last field reached in the recursion has no other values, so each of
                        // its values starts a one-element set.
                        newValueSets.Add(new List<ProductAttributeValue>(){leadingValue});
                    }
                }
            }

            return newValueSets;
        }
        
        #endregion
    }
}
