/*
 * Lists site content one page at a time, passing every filter, sort, language and version type
 * straight through to OSiteContentCommand, with no checks of its own.
 */
using TorroZo.Common.Tags;

namespace TorroZo.Core.Sites;

public partial class OSiteContentManager
{
	public static Task<OSiteContentCollection> GetContentsAsync(int pageIndex, int pageSize
		, long siteId, string nameKeywords, OSiteContentType siteContentType
		, long siteContentCategoryId, EntityStatus? entityStatus, string sort, long languageId = 0
		, OSiteContentVersionType versionType = OSiteContentVersionType.General)
	{
		return OSiteContentCommand.GetContentsAsync(pageIndex, pageSize, siteId, nameKeywords, siteContentType
			, siteContentCategoryId, entityStatus, sort, languageId, versionType);
	}
}
