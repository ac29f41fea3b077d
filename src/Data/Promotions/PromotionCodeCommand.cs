/*
 * Reads and stores promotion codes; the list query joins optional filters, each turned off when
 * its value is 0 or less or, for the code list, null.
 */
using TorroZo.Common.Promotions;

namespace TorroZo.Data.Promotions;

public static class PromotionCodeCommand
{
    /// <summary>Exact codes; a site or channel of 0 on either side matches any; Sta Active keeps the Active codes valid now.</summary>
    public static async Task<PromotionCodeCollection> GetPromotionCodesAsync(PromotionCodeFilter f)
    {
        // Read once so every code is checked against the same instant.
        var now = DateTime.UtcNow;
        // E.g. SiteId 5 keeps codes of site 5 and of site 0 but not of site 7; an empty code list
        // matches nothing, and a default ValidFromUtc or ValidToUtc leaves that end of the window
        // open.
        return (await EntityStore.ListAsync<PromotionCode>(c => (f.AccountId <= 0 || c.AccountId == f.AccountId) &&
                (f.PromotionId <= 0 || c.PromotionId == f.PromotionId) && (f.PromotionCodes == null || f.PromotionCodes.Contains(c.Code)) &&
                (f.SiteId <= 0 || c.SiteId <= 0 || c.SiteId == f.SiteId) && (f.SalesChannelId <= 0 || c.SalesChannelId <= 0 || c.SalesChannelId == f.SalesChannelId) &&
                (f.Sta != PromotionCodeSta.Active || c.Status == EntityStatus.Active && (c.ValidFromUtc == default || c.ValidFromUtc <= now) &&
                    (c.ValidToUtc == default || c.ValidToUtc >= now))))
            .ToCollection<PromotionCode, PromotionCodeCollection>();
    }

    public static Task<PromotionCode> GetPromotionCodeAsync(long id) => EntityStore.GetAsync<PromotionCode>(id);
    public static Task<PromotionCode> CreatePromotionCode(PromotionCode code) => EntityStore.InsertAsync(code);
    public static Task<PromotionCode> UpdatePromotionCode(PromotionCode code) => EntityStore.UpdateAsync(code);
    public static Task<bool> DeletePromotionCodeAsync(long id) => EntityStore.DeleteAsync<PromotionCode>(id);
}
