using System.Threading.Tasks;
using TorroZo.Common.Products;
using TorroZo.Core.Settings;
using TorroZo.Data;

namespace TorroZo.Core.Products;

/// <summary>
/// Thin guard layer over TierPriceCommand: each method rejects ids or quantities that cannot match
/// a row and returns an empty or null result instead of calling the data layer.
/// </summary>
public class TierPriceManager
{
    /// <summary>
    /// Zero for an id or quantity filter and null for a nullable filter are passed through
    /// unchanged; status defaults to Active, so inactive tiers are excluded unless null or another
    /// status is given.
    /// </summary>
    public static Task<TierPriceCollection> GetTierPricesAsync(int pageIndex, int pageSize, long productId, int minOrderQuantity = 0
                                                              , int maxOrderQuantity = 0, decimal? minUnitPrice = null, decimal? maxUnitPrice = null
                                                              , long measureUnitId = 0, long variantId = 0
                                                              , bool? isDefaultPrice = null, long tierPriceGroupId = 0
                                                              , long currencyId = 0, EntityStatus? status = EntityStatus.Active
                                                              , bool? includeCostPrice = false, bool? showOnlyCostPrice = false)
    {
        // A productId of zero or below yields an empty collection rather than null, so callers can
        // enumerate the result without a null check.
        return productId > 0
                   ? TierPriceCommand.GetTierPricesAsync(pageIndex, pageSize, productId, minOrderQuantity
                                                        , maxOrderQuantity, minUnitPrice, maxUnitPrice, measureUnitId, variantId
                                                        , isDefaultPrice, tierPriceGroupId, currencyId, status, includeCostPrice
                                                        , showOnlyCostPrice)
                   : Task.FromResult(new TierPriceCollection());
    }

    /// <summary>
    /// Both productId and quantity must be positive; a quantity of zero or below returns null
    /// instead of querying for a matching tier.
    /// </summary>
    public static Task<TierPrice> GetMatchedTierPriceAsync(long productId, int quantity
                                                          , long productVariantId = 0, long tierPriceGroupId = 0)
    {
        return productId > 0 && quantity > 0
                   ? TierPriceCommand.GetMatchedTierPriceAsync(productId, quantity, productVariantId, tierPriceGroupId)
                   : Task.FromResult<TierPrice>(null);
    }

    /// <summary>
    /// The null-conditional makes a null tierPrice compare as false, so it returns null without
    /// throwing; a positive ProductId and CurrencyId are both required.
    /// </summary>
    public static Task<TierPrice> CreateTierPriceAsync(TierPrice tierPrice, bool updateStatus = false)
    {
        return tierPrice?.ProductId > 0 && tierPrice?.CurrencyId > 0
                   ? TierPriceCommand.CreateTierPriceAsync(tierPrice, updateStatus)
                   : Task.FromResult<TierPrice>(null);
    }

    public static Task<TierPrice> UpdateTierPriceAsync(TierPrice tierPrice
                                                      , bool updateTimeStamp = true, bool updateStatus = false
                                                      , bool createPriceHistory = true, TierPriceChangeType priceChangeType = TierPriceChangeType.External)
    {
        // Update additionally needs a positive Id; a tier price without one returns null and is
        // never treated as a create.
        return tierPrice != null && tierPrice.Id > 0 && tierPrice.ProductId > 0 && tierPrice.CurrencyId > 0
                   ? TierPriceCommand.UpdateTierPriceAsync(tierPrice, updateTimeStamp, updateStatus
                                                          , createPriceHistory, priceChangeType)
                   : Task.FromResult<TierPrice>(null);
    }

    public static Task<bool> DeleteTierPriceAsync(long tierPriceId)
    {
        // Non-positive ids return false without reaching the data layer.
        return tierPriceId <= 0 ? Task.FromResult(false) : TierPriceCommand.DeleteTierPriceAsync(tierPriceId);
    }

    public static Task<TierPrice> GetTierPriceAsync(long tierPriceId)
    {
        return tierPriceId <= 0 ? Task.FromResult<TierPrice>(null) : TierPriceCommand.GetTierPriceAsync(tierPriceId);
    }
}
