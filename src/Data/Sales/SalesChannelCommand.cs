/*
 * Creates, updates, reads and searches an account's sales channels, and can add an Active default
 * channel of a given type.
 */
using TorroZo.Common.Sales;

namespace TorroZo.Data.Sales;

public static class SalesChannelCommand
{
    public static Task<SalesChannel> CreateNewSalesChannelAsync(SalesChannel channel) => EntityStore.InsertAsync(channel);
    public static Task<SalesChannel> UpdateSalesChannelAsync(SalesChannel channel) => EntityStore.UpdateAsync(channel);
    public static Task<SalesChannel> GetSalesChannelAsync(long id) => EntityStore.GetAsync<SalesChannel>(id);

    /// <summary>
    /// A category id of 0, a null status and a null or empty type list each turn their filter off;
    /// a list of two types matches channels of either.
    /// </summary>
    public static async Task<SalesChannelCollection> GetSalesChannelsAsync(SalesChannelSearchFilter f) =>
        (await EntityStore.ListAsync<SalesChannel>(c => c.AccountId == f.AccountId && (f.ChannelCategoryId == 0 || c.ChannelCategoryId == f.ChannelCategoryId) &&
            c.Name.MatchesKeywords(f.NameKeywords) && (f.Status == null || c.Status == f.Status) &&
            (f.ChannelTypes == null || f.ChannelTypes.Length == 0 || f.ChannelTypes.Contains(c.ChannelType))))
        .Page<SalesChannel, SalesChannelCollection>(f.PageIndex, f.PageSize);

    /// <summary>
    /// The name is "Default " followed by the type's enum name.
    /// </summary>
    public static Task<SalesChannel> CreateDefaultSalesChannelAsync(long accountId, SalesChannelType type) =>
        EntityStore.InsertAsync(new SalesChannel { AccountId = accountId, ChannelType = type, Name = "Default " + type, Status = EntityStatus.Active });
}
