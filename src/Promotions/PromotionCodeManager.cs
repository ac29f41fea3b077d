/*
 * Forwards promotion code reads and writes to PromotionCodeCommand unchanged, except
 * GetValidPromotionCodesAsync, which builds its own filter.
 */
using TorroZo.Common.Promotions;
using TorroZo.Data.Promotions;

namespace TorroZo.Core.Promotions;

public class PromotionCodeManager
{
    public static Task<PromotionCodeCollection> GetValidPromotionCodesAsync(long accountId,
        List<string> promotionCodes, long siteId = 0, long salesChannelId = 0)
    {
        // An account id of 0 or less, a null list or an empty list returns an empty collection
        // without a data call. Site and sales channel ids are passed on as given, including 0.
        if (accountId <= 0 || promotionCodes == null || promotionCodes.Count() <= 0)
            return Task.FromResult(new PromotionCodeCollection());

        // Status is fixed to Active, so codes in any other status are never returned here,
        // whichever codes are asked for.
        return PromotionCodeCommand.GetPromotionCodesAsync(new PromotionCodeFilter
        {
            AccountId = accountId, PromotionCodes = promotionCodes, SiteId = siteId,
            SalesChannelId = salesChannelId,
            Sta = PromotionCodeSta.Active
        });
    }

    public static Task<PromotionCodeCollection> GetPromotionCodesAsync(PromotionCodeFilter filter)
    {
        return PromotionCodeCommand.GetPromotionCodesAsync(filter);
    }

    public static Task<PromotionCode> GetPromotionCodeAsync(long promotionCodeId)
    {
        return PromotionCodeCommand.GetPromotionCodeAsync(promotionCodeId);
    }

    public static Task<PromotionCode> CreatePromotionCode(PromotionCode code)
    {
        return
            PromotionCodeCommand.CreatePromotionCode(code);
    }

    public static Task<PromotionCode> UpdatePromotionCode(PromotionCode code)
    {
        return
            PromotionCodeCommand.UpdatePromotionCode(code);
    }

    public static async Task<bool> DeletePromotionCodeAsync(long id)
    {
        return
            await PromotionCodeCommand.DeletePromotionCodeAsync(id);
    }
}
