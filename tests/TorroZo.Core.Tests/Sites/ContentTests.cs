/*
 * Checks site content such as posts. Creating content also creates a permalink route from its
 * name. Reading content in a missing language creates a copy of it once. Content settings are read
 * through field values that belong to the content. A bundle saves content together with its
 * categories, tags, media and feature image. Each test builds a fresh site through
 * SiteTests.NewSiteAsync, and NewPostAsync adds a post in language 1.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Sites;
using TorroZo.Common.Storage;
using TorroZo.Core.Sites;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Sites;

public class ContentTests
{
    private static Task<OSiteContent> NewPostAsync(OSite site, string name = "Hello World") => OSiteContentManager.CreateContentAsync(new OSiteContent
        { SiteId = site.Id, AuthorUserId = 3, Name = name, SiteContentType = OSiteContentType.Post, DefaultLanguageId = 1, LanguageId = 1 });

    [Fact]
    public async Task ContentIsCreatedWithItsRouteListedUpdatedAndDeleted()
    {
        var site = await SiteTests.NewSiteAsync();
        var post = await NewPostAsync(site);
        await NewPostAsync(site, "Other");
        // The route comes from the name: "Hello World" becomes hello-world under /posts.
        Assert.Equal("/posts/hello-world", Assert.Single(await OSiteRouteManager.GetPermalinkRoutesAsync(0, 0, site.Id, siteContentId: post.Id)).UrlExpression);
        post.Content = "Hi";
        Assert.Equal("Hi", (await OSiteContentManager.UpdateContentAsync(post)).Content);
        // The post must be made active before the listing below, which filters on active status.
        Assert.True(await OSiteContentManager.ChangeContentStatusAsync(post.Id, EntityStatus.Active));

        // The keyword "hello" matches only the first post, not "Other", so the total is 1.
        var listed = await OSiteContentManager.GetContentsAsync(0, 0, site.Id, "hello", OSiteContentType.Post, 0, EntityStatus.Active, "name");
        Assert.Equal(("Hi", 1), (Assert.Single(listed).Content, listed.TotalRecordsCount));
        Assert.True(await OSiteContentManager.DeleteContentAsync(post.Id));
        Assert.Null(await OSiteContentManager.GetContentAsync(post.Id));
    }

    [Fact]
    public async Task AMissingLanguageGetsACopyOfTheDefaultContentOnce()
    {
        var site = await SiteTests.NewSiteAsync();
        var post = await NewPostAsync(site);
        // Asking for language 2, which has no content yet, returns a new copy that points back to
        // the original and keeps its name.
        var copy = await OSiteContentManager.GetContentAsync(post.Id, languageId: 2);
        Assert.Equal((post.Id, 2L, "Hello World"), (copy.OriginalContentId, copy.LanguageId, copy.Name));
        Assert.NotEqual(post.Id, copy.Id);
        // A second read returns the same copy, so the copy is made only once.
        Assert.Equal(copy.Id, (await OSiteContentManager.GetContentAsync(post.Id, languageId: 2)).Id);
        // Asking for the content's own language returns the original instead of a copy.
        Assert.Equal(post.Id, (await OSiteContentManager.GetContentAsync(post.Id, languageId: 1)).Id);
        // Filtering the listing by language 2 returns just the copy.
        Assert.Equal(copy.Id, Assert.Single(await OSiteContentManager.GetContentsAsync(0, 0, site.Id, null, OSiteContentType.NotDefined, 0, null, null, 2)).Id);
    }

    [Fact]
    public async Task ContentSettingsAreTheValuesOfTheContentAndTheme()
    {
        var site = await SiteTests.NewSiteAsync();
        var post = await NewPostAsync(site);
        // The field value is attached to the post as a content setting with custom id 8.
        await EntityStore.InsertAsync(new EntityFieldValue
            { EntityType = EntityType.SiteContent, EntityId = post.Id, CustomEntityType = CustomEntityType.ContentSetting, CustomEntityId = 8, Value = "wide" });

        Assert.Equal("wide", Assert.Single(await OSiteContentManager.GetContentSettingsAsync(post.Id, 8, OSiteContentType.Post)).Value);
        // The same content and setting id give nothing when asked for as theme settings.
        Assert.Empty(await OSiteContentManager.GetContentSettingsAsync(post.Id, 8, OSiteContentType.Theme));
    }

    [Fact]
    public async Task ABundleSavesTheContentWithCategoriesTagsMediaAndFeatureImage()
    {
        var site = await SiteTests.NewSiteAsync();
        var category = await EntityStore.InsertAsync(new EntityCategory { AccountId = site.AccountId, Name = "News", EntityType = EntityType.SiteContentCategory });
        var image = await EntityStore.InsertAsync(new FileItem { AccountId = site.AccountId, Name = "a.png" });
        // The content has no language ids set here.
        var bundle = await OSiteContentManager.CreateOrUpdateSiteContentBundleAsync(new OSiteContentBundle
        {
            SiteContent = new OSiteContent { SiteId = site.Id, AuthorUserId = 3, Name = "Launch", SiteContentType = OSiteContentType.Post },
            Categories = [category], Tags = [new SiteContentEntityTag { Name = "launch" }], MediaFiles = [image], FeatureImageFile = image
        });

        Assert.True(bundle.SiteContent.Id > 0);
        Assert.Equal((category.Id, "launch", image.Id), (Assert.Single(bundle.Categories).Id, Assert.Single(bundle.Tags).Name, bundle.FeatureImageFile.Id));
        // Filtering the listing by the category returns the bundle's content, so the category link
        // was stored.
        Assert.Equal(bundle.SiteContent.Id, Assert.Single(await OSiteContentManager.GetContentsAsync(0, 0, site.Id, null, OSiteContentType.Post, category.Id, null, null)).Id);
    }
}
