/*
 * Manages site navigation items, checking inputs before calling the navigation data command. When
 * a site has no items, reads fall back to creating a default group item. Creating or updating a
 * post or product category generates a route through OSiteRouteManager, stores it on the matching
 * permalink and queues jobs for the item and its site. An item's EntityId holds its site id, which
 * is why creation looks the site up through OSiteManager.
 */
using TorroZo.Common.Directory;
using TorroZo.Common.Entities;
using TorroZo.Common.Sites;
using TorroZo.Data.Sites;

namespace TorroZo.Core.Sites;

public class OSiteNavigationItemManager
{
    public static async Task<OSiteNavigationItemCollection> GetNavigationItemsAsync(
        OSiteNavigationItemSearchQuery filters)
    {
        var result = new OSiteNavigationItemCollection();
        // Without a positive site id the empty collection is returned and nothing is queried.
        if (!(filters?.SiteId > 0))
            return result;

        result = await OSiteNavigationItemCommand.GetNavigationItemsAsync(filters);

        // The fallback runs only for an empty first-page query of top-level items with no
        // keywords, no menu id and a status that is unset or Active. A narrower query that finds
        // nothing returns its empty result as is.
        if ((result?.Count ?? 0) == 0 &&
            filters.PageIndex <= 0 &&
            (null == filters?.ParentId || 0 >= filters?.ParentId) &&
            filters.NameKeywords.IsNullOrEmpty() &&
            (!filters.Status.HasValue ||
             EntityStatus.Active == filters.Status) &&
            0 >= filters.MenuId)
        {
            // This sets SkipCache on the caller's filter object, so the retry reads past the cache
            // and the flag stays set on that object after the call.
            filters.SkipCache = true;
            result = await OSiteNavigationItemCommand.GetNavigationItemsAsync(filters);
            if (result?.Count > 0)
                return result;

            //Create new default category if missing one
            var site = await OSiteManager.GetSiteAsync(filters.SiteId);
            if (null == site)
                return result;
            // The default item is an active group tied to the site, named with a translation made
            // for the site's account.
            var newNavigationItem = new OSiteNavigationItem
            {
                AccountId = site.AccountId,
                Name = await OePresetDataTranslator.TranslateAsync(
                    OeCore.DefaultNames.Entities.EntityCategories.DefaultCategoryName(
                        EntityType.OSite),
                    site.AccountId),
                Status = EntityStatus.Active,
                EntityType = EntityType.OSite,
                EntityId = filters.SiteId,
                SiteContentType = OSiteContentType.Group,
                SortOrder = 0
            };
            var createdNavigationItem = await CreateNavigationItemAsync(newNavigationItem);
            // On success the result holds only the new item; if creation fails, the empty retry
            // result is returned.
            result = createdNavigationItem is null ? result : [createdNavigationItem];
        }

        return result;
    }


    public static Task<OSiteNavigationItem> GetNavigationItemAsync(long itemId, long languageId = 0)
    {
        if (itemId <= 0)
            return Task.FromResult<OSiteNavigationItem>(null);
        return OSiteNavigationItemCommand.GetNavigationItemAsync(itemId, languageId);
    }


    public static async Task<OSiteNavigationItem> UpdateNavigationItemAsync(OSiteNavigationItem navItem)
    {
        // The item needs a positive id, account id and entity id, and must belong to an OSite
        // entity.
        if (!(navItem?.Id > 0) || navItem.AccountId <= 0 || 0 >= navItem.EntityId ||
            navItem.EntityType != EntityType.OSite)
            return null;

        var savedNavItem = await OSiteNavigationItemCommand.UpdateNavigationItemAsync(navItem);
        // Route generation follows only for post and product categories saved with a positive site
        // id; other items are returned right after the save.
        if (null == savedNavItem || savedNavItem.SiteContentType is not (OSiteContentType.PostCategory or OSiteContentType.ProductCategory) ||
            0 >= savedNavItem.SiteId) return savedNavItem;
        // The route is generated from the content type sent in, while the permalink below is
        // chosen from the saved item's content type.
        var siteContentRoute = await OSiteRouteManager.GenerateRouteAsync(savedNavItem.SiteId,
            navItem.SiteContentType, savedNavItem.Name, savedNavItem.Id);
        // With no route, or a route without a positive id, the saved item is returned and no jobs
        // are queued.
        if (null == siteContentRoute || 0 >= siteContentRoute.Id) return savedNavItem;
        switch (savedNavItem.SiteContentType)
        {
            case OSiteContentType.Page:
            case OSiteContentType.NewsPage:
            case OSiteContentType.Forum:
                savedNavItem.SiteContentPermalink = siteContentRoute;
                break;
            case OSiteContentType.PostCategory:
                savedNavItem.SitePostCategoryPermalink = siteContentRoute;
                break;
            case OSiteContentType.Product:
                savedNavItem.SiteProductPermalink = siteContentRoute;
                break;
            case OSiteContentType.ProductCategory:
                savedNavItem.SiteProductCategoryPermalink = siteContentRoute;
                break;
            case OSiteContentType.Promotion:
                savedNavItem.PromotionProductCategoryPermalink = siteContentRoute;
                break;
        }

        // Jobs are queued only after a route was generated: one for the item and one for its site.
        OeCore.InstanceDefault.QueueJob<OSiteNavigationItem>(TorroZo.Common.Workflows.JobQueueType.UpdateOSiteProperty, navItem.Id);
        OeCore.InstanceDefault.QueueJob<OSite>(TorroZo.Common.Workflows.JobQueueType.UpdateOSiteProperty,
            savedNavItem.SiteId);
        return savedNavItem;
    }


    public static Task<OSiteNavigationItem> GetHomePageNavigationItemAsync(long siteId)
    {
        if (siteId <= 0)
            return Task.FromResult<OSiteNavigationItem>(null);
        return OSiteNavigationItemCommand.GetHomePageNavigationItemAsync(siteId);
    }


    public static async Task<bool> ChangeNavigationItemStatus(long itemId, EntityStatus newStatus)
    {
        // The short-circuit returns false for an item id of zero or less without calling the
        // command.
        return itemId > 0 && await OSiteNavigationItemCommand.ChangeNavigationItemStatus(itemId, newStatus);
    }


    public static async Task<OSiteNavigationItem> CreateNavigationItemAsync(OSiteNavigationItem newNavItem,
        bool enforceStatusActive = true)
    {
        // EntityId is treated as the site id, so it is looked up as a site below.
        if (!(newNavItem?.AccountId > 0) || newNavItem.EntityId <= 0 || newNavItem.EntityType != EntityType.OSite)
            return null;

        var relSite = await OSiteManager.GetSiteAsync(newNavItem.EntityId);
        if (relSite is null || relSite.Id <= 0)
            return null;
        // Computed before the save: an item with no language, or with the site's default language,
        // counts as default-language.
        var byDefaultLanguage = newNavItem.LanguageId <= 0 || newNavItem.LanguageId == relSite.DefaultLanguageId;

        var savedNavItem = await OSiteNavigationItemCommand.CreateNavigationItemAsync(newNavItem, enforceStatusActive);
        if (null == savedNavItem ||
            savedNavItem.SiteContentType is not (OSiteContentType.PostCategory or OSiteContentType.ProductCategory) ||
            savedNavItem.SiteId <= 0) return savedNavItem;
        //auto generate route for groups(menus) that are post/product category
        var siteContentRoute = await OSiteRouteManager.GenerateRouteAsync(savedNavItem.SiteId,
            newNavItem.SiteContentType, savedNavItem.Name, savedNavItem.Id);
        if (null == siteContentRoute || siteContentRoute.Id <= 0) return savedNavItem;
        switch (savedNavItem.SiteContentType)
        {
            case OSiteContentType.Page:
            case OSiteContentType.NewsPage:
            case OSiteContentType.Forum:
                savedNavItem.SiteContentPermalink = siteContentRoute;
                break;
            case OSiteContentType.PostCategory:
                savedNavItem.SitePostCategoryPermalink = siteContentRoute;
                break;
            case OSiteContentType.Product:
                savedNavItem.SiteProductPermalink = siteContentRoute;
                break;
            case OSiteContentType.ProductCategory:
                savedNavItem.SiteProductCategoryPermalink = siteContentRoute;
                break;
            case OSiteContentType.Promotion:
                savedNavItem.PromotionProductCategoryPermalink = siteContentRoute;
                break;
        }

        // Items in another language keep their route but get no queued jobs.
        if (!byDefaultLanguage) return savedNavItem;

        OeCore.InstanceDefault.QueueJob<OSiteNavigationItem>(TorroZo.Common.Workflows.JobQueueType.OwnerEntityCreated, savedNavItem.Id);
        OeCore.InstanceDefault.QueueJob<OSite>(TorroZo.Common.Workflows.JobQueueType.UpdateOSiteProperty,
            savedNavItem.SiteId);

        return savedNavItem;
    }


    public static async Task<bool> UpdatePromotionIdsInStringAsync(OSiteNavigationItemAssociation model)
    {
        // Passed straight to the command with no validation.
        return await OSiteNavigationItemCommand.UpdatePromotionIdsInStringAsync(model);
    }
}
