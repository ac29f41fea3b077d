/*
 * Tests site navigation items. A site with no menu gets one default group on an unfiltered read.
 * Category items get a permalink and queue background jobs when created or updated. A home page
 * item can be looked up, given promotion ids and hidden by changing its status. The Item helper
 * builds an item owned by the site's account and tied to the site entity.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Sites;
using TorroZo.Core.Sites;

namespace TorroZo.Core.Tests.Sites;

public class NavigationTests
{
    private static OSiteNavigationItem Item(OSite site, string name, OSiteContentType type) =>
        new() { AccountId = site.AccountId, EntityType = EntityType.OSite, EntityId = site.Id, Name = name, SiteContentType = type };

    [Fact]
    public async Task AnEmptySiteMenuIsSeededWithOneDefaultGroup()
    {
        var site = await SiteTests.NewSiteAsync();
        // The keyword-filtered read runs first on the empty menu, returns nothing and seeds
        // nothing.
        Assert.Empty(await OSiteNavigationItemManager.GetNavigationItemsAsync(new OSiteNavigationItemSearchQuery { SiteId = site.Id, NameKeywords = "x" }));
        // The unfiltered read adds one active group item for the site.
        var seeded = Assert.Single(await OSiteNavigationItemManager.GetNavigationItemsAsync(new OSiteNavigationItemSearchQuery { SiteId = site.Id }));
        Assert.Equal((OSiteContentType.Group, EntityStatus.Active, site.Id), (seeded.SiteContentType, seeded.Status, seeded.SiteId));
        Assert.False(string.IsNullOrEmpty(seeded.Name));
        // A repeat read returns the same item, so the group is seeded once.
        Assert.Equal(seeded.Id, Assert.Single(await OSiteNavigationItemManager.GetNavigationItemsAsync(new OSiteNavigationItemSearchQuery { SiteId = site.Id })).Id);
    }

    [Fact]
    public async Task CategoryItemsGetARouteAndQueueTheirJobsOnCreateAndUpdate()
    {
        var site = await SiteTests.NewSiteAsync();
        var created = await OSiteNavigationItemManager.CreateNavigationItemAsync(Item(site, "Mugs", OSiteContentType.ProductCategory));
        // A product category named "Mugs" gets /categories/mugs.
        Assert.Equal("/categories/mugs", created.SiteProductCategoryPermalink.UrlExpression);
        // Creation queues a job about the new item and an update job about its site.
        Assert.True(await TestHost.QueuedAsync("OwnerEntityCreated", TestHost.JobAbout<OSiteNavigationItem>(created.Id)));
        Assert.True(await TestHost.QueuedAsync("UpdateOSiteProperty", TestHost.JobAbout<OSite>(site.Id)));

        created.Name = "Blog";
        created.SiteContentType = OSiteContentType.PostCategory;
        // Changing the type to post category moves the route, so "Blog" becomes /blog/blog.
        var updated = await OSiteNavigationItemManager.UpdateNavigationItemAsync(created);
        Assert.Equal("/blog/blog", updated.SitePostCategoryPermalink.UrlExpression);
        // The update queues a site-property job about the item, not the site.
        Assert.True(await TestHost.QueuedAsync("UpdateOSiteProperty", TestHost.JobAbout<OSiteNavigationItem>(created.Id)));
        // An item with no name, tied to an unknown entity, is rejected, and the create returns
        // null.
        Assert.Null(await OSiteNavigationItemManager.CreateNavigationItemAsync(new OSiteNavigationItem { AccountId = 1, EntityType = EntityType.OSite, EntityId = TestHost.NewId() }));
    }

    [Fact]
    public async Task ItemsAreReadChangedInStatusAndGivenPromotions()
    {
        var site = await SiteTests.NewSiteAsync();
        var home = Item(site, "Home", OSiteContentType.Page);
        home.IsHomePage = true;
        home = await OSiteNavigationItemManager.CreateNavigationItemAsync(home);

        Assert.Equal(home.Id, (await OSiteNavigationItemManager.GetHomePageNavigationItemAsync(site.Id)).Id);
        // Promotions are stored as a comma-separated string and read back unchanged.
        Assert.True(await OSiteNavigationItemManager.UpdatePromotionIdsInStringAsync(new OSiteNavigationItemAssociation { NavigationItemId = home.Id, PromotionIdsInString = "3,4" }));
        Assert.Equal("3,4", (await OSiteNavigationItemManager.GetNavigationItemAsync(home.Id)).PromotionIdsInString);
        Assert.True(await OSiteNavigationItemManager.ChangeNavigationItemStatus(home.Id, EntityStatus.InActive));
        // Once inactive, the home item is no longer found as the site's home page.
        Assert.Null(await OSiteNavigationItemManager.GetHomePageNavigationItemAsync(site.Id));
    }
}
