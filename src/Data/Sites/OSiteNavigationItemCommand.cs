/*
 * Lists, reads, creates and updates a site's navigation items. Creation and update pass through
 * OfSite, which fills in the SiteId of an item attached to a site entity.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Sites;

namespace TorroZo.Data.Sites;

public static class OSiteNavigationItemCommand
{
    /// <summary>The site's items under the parent (none: the top level), by sort order.</summary>
    public static async Task<OSiteNavigationItemCollection> GetNavigationItemsAsync(OSiteNavigationItemSearchQuery query) =>
        (await EntityStore.ListAsync<OSiteNavigationItem>(i => i.SiteId == query.SiteId &&
            (query.ParentId > 0 ? i.ParentId == query.ParentId : i.ParentId <= 0) && i.Name.MatchesKeywords(query.NameKeywords) &&
            (query.Status == null || i.Status == query.Status) && (query.MenuId <= 0 || i.MenuId == query.MenuId) &&
            (query.LanguageId <= 0 || i.LanguageId == query.LanguageId)))
        .OrderBy(i => i.SortOrder).Page<OSiteNavigationItem, OSiteNavigationItemCollection>(query.PageIndex, query.PageSize);

    /// <summary>The item; with a language, only when it is in that language or in none.</summary>
    public static async Task<OSiteNavigationItem> GetNavigationItemAsync(long itemId, long languageId) =>
        await EntityStore.GetAsync<OSiteNavigationItem>(itemId) is { } item && (languageId <= 0 || item.LanguageId <= 0 || item.LanguageId == languageId)
            ? item : null;

    private static OSiteNavigationItem OfSite(OSiteNavigationItem item)
    {
        // For example, SiteId 0, EntityType OSite and EntityId 7 give SiteId 7. An item that
        // already has a positive SiteId keeps it.
        if (item.SiteId <= 0 && item.EntityType == EntityType.OSite) item.SiteId = item.EntityId;
        return item;
    }

    public static Task<OSiteNavigationItem> CreateNavigationItemAsync(OSiteNavigationItem item, bool enforceStatusActive)
    {
        // When enforceStatusActive is set, it overrides whatever status the caller set.
        if (enforceStatusActive) item.Status = EntityStatus.Active;
        return EntityStore.InsertAsync(OfSite(item));
    }

    public static Task<OSiteNavigationItem> UpdateNavigationItemAsync(OSiteNavigationItem item) => EntityStore.UpdateAsync(OfSite(item));

    /// <summary>
    /// Returns the first active item flagged as the home page, or null when there is none.
    /// </summary>
    public static async Task<OSiteNavigationItem> GetHomePageNavigationItemAsync(long siteId) =>
        (await EntityStore.ListAsync<OSiteNavigationItem>(i => i.SiteId == siteId && i.IsHomePage && i.Status == EntityStatus.Active)).FirstOrDefault();

    /// <summary>
    /// Returns true when ChangeAsync found the item and returned it.
    /// </summary>
    public static async Task<bool> ChangeNavigationItemStatus(long itemId, EntityStatus status) =>
        await EntityStore.ChangeAsync<OSiteNavigationItem>(itemId, i => i.Status = status) != null;

    /// <summary>
    /// Returns true when the item was found and its promotion id text was replaced.
    /// </summary>
    public static async Task<bool> UpdatePromotionIdsInStringAsync(OSiteNavigationItemAssociation model) =>
        await EntityStore.ChangeAsync<OSiteNavigationItem>(model?.NavigationItemId ?? 0, i => i.PromotionIdsInString = model.PromotionIdsInString) != null;
}
