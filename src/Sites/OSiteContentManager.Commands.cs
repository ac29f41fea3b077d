/*
 * Saves site content and keeps its route, categories, tags and media files in step with it,
 * leaving storage to OSiteContentCommand. Create and update each check the content, save it, ask
 * OSiteRouteManager for a route and, when one comes back, reload the content while skipping the
 * cache. A failed route is logged, and the saved content is still returned. GetContentAsync can
 * create a copy of content in another language when asked for it. The bundle method runs create or
 * update first, then ties categories, tags and files to the saved id.
 */
using TorroZo.Common.Storage;
using TorroZo.Common.Tags;
using TorroZo.Core.Tags;

namespace TorroZo.Core.Sites;

public partial class OSiteContentManager
{
	public static async Task<OSiteContent> CreateContentAsync(OSiteContent content)
	{
		// A positive author id, a positive site id and a non-empty name are all required; null
		// content or any failed check returns null without writing anything.
		if (content?.AuthorUserId > 0 && content?.SiteId > 0 &&
		    content?.Name.IsNotNullOrEmpty() == true)
		{
			//attempt to save d newly added content
			var result = await OSiteContentCommand.CreateContentAsync(content);
			//if content is saved
			if (result?.Id > 0)
				try
				{
					//attempt to generate a route for the content
					var oSiteRoute = await OSiteRouteManager.GenerateRouteAsync(result.SiteId
						, result.SiteContentType
						, result.Name
						, result.Id);
					//if the route is generated
					if (oSiteRoute?.Id > 0)
						//get the newly saved content and cache
						return await OSiteContentCommand.GetContentAsync(result.Id, skipCache: true);
				}
				catch (Exception e)
				{
					// The exception is logged and not rethrown, so content that was saved is never
					// reported as a failed save just because its route failed.
					OeCore.LogError("An error occurred when generating a route:" + e.Message + "\n" + e.StackTrace, e);
				}

			return result;
		}

		return null;
	}

	public static async Task<OSiteContent> UpdateContentAsync(OSiteContent content)
	{
		// The same checks as creation apply, plus an existing positive id.
		if (content?.Id > 0 && content?.AuthorUserId > 0 && content?.SiteId > 0 &&
		    content?.Name.IsNotNullOrEmpty() == true)
		{
			//attempt to save d newly added content
			var result = await OSiteContentCommand.UpdateContentAsync(content);
			//if content is saved
			if (result?.Id == content.Id)
				try
				{
					//attempt to generate a route for the content
					var oSiteRoute = await OSiteRouteManager.GenerateRouteAsync(result.SiteId
						, result.SiteContentType
						, result.Name
						, result.Id);
					//if the route is generated
					if (oSiteRoute?.Id > 0)
						//get the newly saved content and cache
						result = await OSiteContentCommand.GetContentAsync(result.Id, skipCache: true);
				}
				catch (Exception e)
				{
					OeCore.LogError("An error occurred when generating a route:" + e.Message + "\n" + e.StackTrace, e);
				}

			return result;
		}

		return null;
	}

	public static async Task<bool> ChangeContentStatusAsync(long contentId, EntityStatus status)
	{
		// Unknown status or a non-positive id is rejected before anything is written.
		if (status == EntityStatus.Unknown || contentId <= 0)
			return false;

		var isSuccess = await OSiteContentCommand.ChangeContentStatusAsync(contentId, status);
		if (!isSuccess)
			return false;

		// The status write has already succeeded, so this block always ends in true; a route is
		// only regenerated for content that is now Active.
		try
		{
			var content = await GetContentAsync(contentId);
			if (content?.Id == contentId && content.Status == EntityStatus.Active)
				if ((await OSiteRouteManager.GenerateRouteAsync(content.SiteId,
					    content.SiteContentType, content.Name, content.Id))?.Id > 0)
					ThreadUtils.RunInBackgroundAndForget(
						OSiteContentCommand.GetContentAsync(contentId, skipCache: true));
		}
		catch (Exception e)
		{
			OeCore.LogError("An error occurred when generating a route:" + e.Message + "\n" + e.StackTrace, e);
		}

		return true;
	}

	public static async Task<OSiteContent> GetContentAsync(long contentId, bool getContentSettings = true
		, long languageId = 0, bool skipCache = false)
	{
		if (contentId > 0)
		{
			// The version of the content in the requested language is tried first.
			var content = await OSiteContentCommand.GetContentAsync(contentId, languageId: languageId
				, skipCache);
			if (content?.Id > 0)
			{
				// The object is kept, but its custom values are removed when settings are not
				// wanted.
				if (!getContentSettings)
					content.ContentCustomValues = null;
			}
			else if (languageId > 0)
			{
				content = await OSiteContentCommand.GetContentAsync(contentId, skipCache: skipCache);
				if (content?.Id == contentId && content.DefaultLanguageId != languageId)
				{
					// The JSON round trip gives a separate object, so resetting the id and dates
					// leaves content unchanged.
					var contentCopy = content.JsonSerialize().JsonDeserialize<OSiteContent>();
					contentCopy.Id = 0;
					contentCopy.CreatedOnUtc = DateTime.UtcNow;
					contentCopy.UpdatedOnUtc = DateTime.UtcNow;
					contentCopy.OriginalContentId = contentId;
					contentCopy.LanguageId = languageId;
					// CreateContentAsync also generates a route for the copy; if creation fails,
					// the base content is returned instead.
					contentCopy = await CreateContentAsync(contentCopy);
					if (contentCopy?.Id > 0)
						content = contentCopy;
				}
			}

			return content;
		}

		return null;
	}

	public static async Task<EntityFieldValueCollection> GetContentSettingsAsync(long contentId,
		long themeCustomEntityId, OSiteContentType oSiteContentType, long languageId = 0, bool skipCache = false)
	{
		// Theme content reads theme settings; every other type reads content settings.
		var settingsCEType = oSiteContentType switch
		{
			OSiteContentType.Theme => CustomEntityType.ThemeSetting,
			_ => CustomEntityType.ContentSetting
		};

		// With a language, settings are read for that language's version, which GetContentAsync
		// may create; if none comes back, the original id is kept.
		if (languageId > 0)
		{
			var content = await GetContentAsync(contentId, languageId: languageId);
			if (content?.Id > 0)
				contentId = content.Id;
		}

		// A null result becomes an empty collection, so callers need no null check.
		return await TorroZo.Core.Entities.EntityFieldValueManager.GetValuesAsync(
			       pageIndex: 0
			       , pageSize: 0
			       , entityType: EntityType.Any
			       , accountId: 0
			       , entityId: contentId
			       ,
			       entityFieldAlias: null, entityFieldId: 0, entityFieldGroupId: 0
			       , settingsCEType
			       , isFieldDefinitionValue: null
			       , themeCustomEntityId, skipCache)
		       ?? new EntityFieldValueCollection();
	}

	public static Task<bool> DeleteContentAsync(long contentId)
	{
		if (contentId <= 0)
			return Task.FromResult(false);

		return OSiteContentCommand.DeleteContentAsync(contentId);
	}

	public static async Task<OSiteContentBundle> CreateOrUpdateSiteContentBundleAsync(
		OSiteContentBundle siteContentBundle)
	{
		// Null is returned when the bundle, its content or a positive site id is missing, or when
		// the site does not load with that id.
		if (siteContentBundle?.SiteContent?.SiteId > 0)
		{
			var site = await OSiteManager.GetSiteAsync(siteContentBundle.SiteContent.SiteId);
			if (site?.Id == siteContentBundle.SiteContent.SiteId)
			{
				var result = new OSiteContentBundle();
				if (siteContentBundle.SiteContent.Id <= 0)
					result.SiteContent = await CreateContentAsync(siteContentBundle.SiteContent);
				else
					result.SiteContent = await UpdateContentAsync(siteContentBundle.SiteContent);

				// Associations are written only once the content has a positive id; otherwise
				// result holds only the failed SiteContent.
				if (result.SiteContent?.Id > 0)
				{
					var saveSuccess = false;
					// The category entity type depends on the content type: theme, page, or
					// general content.
					result.Categories =
						await TorroZo.Core.Entities.EntityCategoryManager.UpdateEntityCategoryByAssociationsAsync(
							site.AccountId,
							result.SiteContent.SiteContentType == OSiteContentType.Theme
								? EntityType.SiteThemeCategory
								: result.SiteContent.SiteContentType == OSiteContentType.Page
									? EntityType.SitePageCategory
									: EntityType.SiteContentCategory,
							site.Id, EntityType.SiteContent, result.SiteContent.Id,
							siteContentBundle.Categories.Select(item => new EntityCategoryAssociation
							{
								EntityId = result.SiteContent.Id,
								EntityCategoryId = item.Id
							}), false);

					result.Tags = await TagManager.UpdateEntityTagsAsync<SiteContentEntityTag, SiteContentEntityTagCollection>(
						EntityTagOwnerType.SiteContent, result.SiteContent.Id, siteContentBundle.Tags);

					// save media files
					await TorroZo.Core.Storage.FileItemManager.UpdateFileItemAssociationsAsync(siteContentBundle.MediaFiles,
						new FileItemAssociationData
						{
							StorageType = StorageType.SiteContent,
							SiteId = site.Id,
							SiteContentId = result.SiteContent.Id,
							OwnerAccountId = site.AccountId
						});

					var fileItemCollection = new FileItemCollection();
					// The feature image is handled whenever it is present with a non-negative id,
					// and is flagged as the content's feature image.
					if (siteContentBundle.FeatureImageFile?.Id >= 0)
					{
						fileItemCollection.Add(siteContentBundle.FeatureImageFile);

						var fileResult = await TorroZo.Core.Storage.FileItemManager.UpdateFileItemAssociationsAsync(fileItemCollection,
							new FileItemAssociationData
							{
								StorageType = StorageType.SiteContent,
								SiteId = site.Id,
								SiteContentId = result.SiteContent.Id,
								OwnerAccountId = site.AccountId,
								IsSiteContentFeatureImage = true
							});

						result.FeatureImageFile =
							fileResult?.FirstOrDefault(x => x.Id == siteContentBundle.FeatureImageFile.Id);
						saveSuccess = true;
					}

					// The content is reloaded only when a feature image was handled; category, tag
					// and media changes alone keep the earlier SiteContent.
					if (saveSuccess) result.SiteContent = await GetContentAsync(result.SiteContent.Id, skipCache: true);
				}

				return result;
			}
		}

		return null;
	}
}
