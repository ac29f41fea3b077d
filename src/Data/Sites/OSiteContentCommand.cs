/*
 * Lists, reads, creates and updates site contents and their language copies. Creation and update
 * stamp the times, and status changes go through UpdateContentAsync so they are stamped too.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Sites;

namespace TorroZo.Data.Sites;

public static class OSiteContentCommand
{
    /// <summary>
    /// The site's contents in the language (none: the default-language ones), by type, category, status and name;
    /// sorted by "name" or "created" (with " desc"), else newest change first.
    /// </summary>
    public static async Task<OSiteContentCollection> GetContentsAsync(int pageIndex, int pageSize, long siteId, string nameKeywords,
        OSiteContentType siteContentType, long siteContentCategoryId, EntityStatus? status, string sort, long languageId,
        OSiteContentVersionType versionType)
    {
        // When a category id is given, its EntityIds are used. A missing category gives an empty
        // array, which matches nothing. With no category id the value is null and no category
        // filter applies.
        var inCategory = siteContentCategoryId > 0 ? (await EntityStore.GetAsync<EntityCategory>(siteContentCategoryId))?.EntityIds ?? [] : null;
        // Without a language, only originals are listed, meaning those whose OriginalContentId is
        // zero or less.
        var rows = await EntityStore.ListAsync<OSiteContent>(c => (siteId <= 0 || c.SiteId == siteId) && c.Name.MatchesKeywords(nameKeywords) &&
            (siteContentType == OSiteContentType.NotDefined || c.SiteContentType == siteContentType) &&
            (inCategory == null || inCategory.Contains(c.Id)) && (status == null || c.Status == status) &&
            (languageId > 0 ? c.LanguageId == languageId : c.OriginalContentId <= 0));
        // "desc" anywhere in sort, in any case, reverses the order.
        var desc = sort?.Contains("desc", StringComparison.OrdinalIgnoreCase) == true;
        // Matches by prefix on the lowered text, so "Name desc" sorts by name. Any other text,
        // such as "title", sorts by UpdatedOnUtc.
        Func<OSiteContent, object> key = sort?.ToLowerInvariant() switch
        {
            { } s when s.StartsWith("name") => c => c.Name,
            { } s when s.StartsWith("created") => c => c.CreatedOnUtc,
            _ => c => c.UpdatedOnUtc
        };
        // A null sort gives the newest change first. "created" gives the oldest creation first,
        // and "name desc" sorts names from Z to A. "title" without desc gives the oldest change
        // first.
        var sorted = desc || sort.IsNullOrEmpty() ? rows.OrderByDescending(key) : rows.OrderBy(key);
        return sorted.Page<OSiteContent, OSiteContentCollection>(pageIndex, pageSize);
    }

    public static Task<OSiteContent> CreateContentAsync(OSiteContent content)
    {
        // A given creation time is kept only if SQL datetime can hold it. The default
        // DateTime.MinValue cannot, so it is replaced.
        if (!content.CreatedOnUtc.IsValidSqlDateTime()) content.CreatedOnUtc = DateTime.UtcNow;
        content.UpdatedOnUtc = DateTime.UtcNow;
        return EntityStore.InsertAsync(content);
    }

    public static Task<OSiteContent> UpdateContentAsync(OSiteContent content)
    {
        content.UpdatedOnUtc = DateTime.UtcNow;
        return EntityStore.UpdateAsync(content);
    }

    /// <summary>The content; with a language, the content when in that language, else its copy in it, else null.</summary>
    public static async Task<OSiteContent> GetContentAsync(long contentId, long languageId = 0, bool skipCache = false)
    {
        var content = await EntityStore.GetAsync<OSiteContent>(contentId);
        // The content is returned as is when no language is asked for, when it is missing, or when
        // it is already in that language.
        if (languageId <= 0 || content == null || content.LanguageId == languageId) return content;
        // Otherwise the first copy whose OriginalContentId is this id and whose language matches
        // is returned, or null when there is none.
        return (await EntityStore.ListAsync<OSiteContent>(c => c.OriginalContentId == contentId && c.LanguageId == languageId)).FirstOrDefault();
    }

    public static async Task<bool> ChangeContentStatusAsync(long contentId, EntityStatus status)
    {
        var content = await EntityStore.GetAsync<OSiteContent>(contentId);
        if (content == null) return false;
        content.Status = status;
        // Going through UpdateContentAsync also refreshes UpdatedOnUtc.
        return await UpdateContentAsync(content) != null;
    }

    public static Task<bool> DeleteContentAsync(long contentId) => EntityStore.DeleteAsync<OSiteContent>(contentId);
}
