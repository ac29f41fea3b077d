/*
 * Reads, creates and updates promotions; the list is one account's promotions, paged by the
 * filter's index and size.
 */
using TorroZo.Common.Promotions;

namespace TorroZo.Data.Promotions;

public static class PromotionCommand
{
    /// <summary>
    /// AccountId always filters, so a filter with account 0 matches only promotions stored with
    /// account 0.
    /// </summary>
    public static async Task<PromotionCollection> GetPromotionsAsync(PromotionFilter filter) =>
        (await EntityStore.ListAsync<Promotion>(p => p.AccountId == filter.AccountId)).Page<Promotion, PromotionCollection>(filter.PageIndex, filter.PageSize);

    public static Task<Promotion> GetPromotionAsync(long id) => EntityStore.GetAsync<Promotion>(id);
    public static Task<Promotion> CreatePromotion(Promotion promotion) => EntityStore.InsertAsync(promotion);
    public static Task<Promotion> UpdatePromotion(Promotion promotion) => EntityStore.UpdateAsync(promotion);
}
