/*
 * Tests the route manager on a new site from SiteTests.NewSiteAsync. The first test covers
 * generated routes: the url is a slug of the title, a second call for the same content reuses the
 * route, and a clash between contents gets a suffix. The second test covers permalink lookup by
 * product path, by the home page navigation item and by stored routes, along with create, update,
 * fetch by id and filtered listing.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Sites;
using TorroZo.Core.Sites;

namespace TorroZo.Core.Tests.Sites;

public class RouteTests
{
    [Fact]
    public async Task RoutesAreGeneratedOncePerContentWithUniqueUrls()
    {
        var site = await SiteTests.NewSiteAsync();
        // The title "About Us!" is expected to become "/about-us": lower case, the space turned
        // into a hyphen and the "!" dropped. The title is kept as MetaTitle.
        var about = await OSiteRouteManager.GenerateRouteAsync(site.Id, OSiteContentType.Page, "About Us!", 11);
        Assert.Equal(("/about-us", "About Us!", 11L), (about.UrlExpression, about.MetaTitle, about.SiteContentId));
        // This call is for the same content id 11 but with another title, and it is expected to
        // return the stored route rather than make a new one.
        Assert.Equal(about.Id, (await OSiteRouteManager.GenerateRouteAsync(site.Id, OSiteContentType.Page, "About", 11)).Id);
        // Content 12 has a title that also slugs to "/about-us", so the route is expected to get
        // the "-2" suffix.
        Assert.Equal("/about-us-2", (await OSiteRouteManager.GenerateRouteAsync(site.Id, OSiteContentType.Page, "About us", 12)).UrlExpression);
        // With the last argument set to true, the expected url is built from the content id 7
        // instead of from the title "Mugs".
        Assert.Equal("/categories/7", (await OSiteRouteManager.GenerateRouteAsync(site.Id, OSiteContentType.ProductCategory, "Mugs", 7, true)).UrlExpression);
        // The Theme content type is expected to be refused with a TorroZoException.
        await Assert.ThrowsAsync<TorroZoException>(() => OSiteRouteManager.GenerateRouteAsync(site.Id, OSiteContentType.Theme, "Dark", 1));
    }

    [Fact]
    public async Task PermalinksResolveToProductsTheHomeItemOrStoredRoutes()
    {
        var site = await SiteTests.NewSiteAsync();
        // Before a home navigation item exists, "/" is expected to resolve to null.
        Assert.Null(await OSiteRouteManager.GetPermalinkRouteAsync(site.Id, "/"));
        await OSiteNavigationItemManager.CreateNavigationItemAsync(new OSiteNavigationItem
            { AccountId = site.AccountId, EntityType = EntityType.OSite, EntityId = site.Id, Name = "Home", SiteContentType = OSiteContentType.Page, SiteContentId = 5, IsHomePage = true });
        var route = await OSiteRouteManager.CreatePermalinkRouteAsync(new OSiteRoute { SiteId = site.Id, UrlExpression = "/sale", SiteContentId = 9 });
        route.MetaTitle = "Sale";
        await OSiteRouteManager.UpdatePermalinkRouteAsync(route);

        // Product paths need no stored route. "products/42/" is expected to give ProductId 42 and
        // a url with a leading slash and no trailing one.
        var product = await OSiteRouteManager.GetPermalinkRouteAsync(site.Id, "products/42/");
        Assert.Equal((42L, "/products/42"), (product.ProductId, product.UrlExpression));
        Assert.Equal(5, (await OSiteRouteManager.GetPermalinkRouteAsync(site.Id, "")).SiteContentId);
        // " /SA LE?ref=1" is expected to match the stored "/sale": the leading space is trimmed,
        // the case is ignored, the inner space is removed and the query string is dropped.
        Assert.Equal(route.Id, (await OSiteRouteManager.GetPermalinkRouteAsync(site.Id, " /SA LE?ref=1")).Id);
        Assert.Equal("Sale", (await OSiteRouteManager.GetPermalinkRouteByIdAsync(route.Id)).MetaTitle);
        Assert.Equal(route.Id, Assert.Single(await OSiteRouteManager.GetPermalinkRoutesAsync(0, 0, site.Id, siteContentId: 9)).Id);
        // A route with neither a url nor a content id is expected to be rejected with an
        // exception.
        await Assert.ThrowsAsync<TorroZoException>(() => OSiteRouteManager.CreatePermalinkRouteAsync(new OSiteRoute { SiteId = site.Id }));
    }
}
