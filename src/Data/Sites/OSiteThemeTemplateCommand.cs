/*
 * Queries and stores theme templates. The platform list keeps only Approved templates whose author
 * is the account configured as the platform's own, sorted by name. The paged search combines
 * optional filters with a site scope; a null or non-positive purchase currency id sets no currency
 * filter. Templates with a SpecificForSiteId of 0 or less belong to every site. With
 * specificForSiteId 7, a normal search returns those templates plus site 7's own; the site-only
 * flag returns just site 7's, and nothing when the id is 0 or less.
 */
using TorroZo.Common.Sites;

namespace TorroZo.Data.Sites;

public static class OSiteThemeTemplateCommand
{
    /// <summary>The approved templates the platform's own account authored.</summary>
    public static async Task<OSiteThemeTemplateCollection> GetPlatformTemplatesAsync(bool skipCache) =>
        (await EntityStore.ListAsync<OSiteThemeTemplate>(t => t.AuthorAccountId == OeCore.InstanceDefault.TorroZoAccountId &&
            t.Status == EntityStatus.Approved)).OrderBy(t => t.Name).ToCollection<OSiteThemeTemplate, OSiteThemeTemplateCollection>();

    /// <summary>
    /// Templates by author, status, name and price; those for any site and for specificForSiteId, or with
    /// showSiteSpecificTemplatesOnly only the latter.
    /// </summary>
    public static async Task<OSiteThemeTemplateCollection> GetTemplatesAsync(int pageIndex, int pageSize, long authorAccountId,
        long authorContactId, EntityStatus? status, string nameKeywords, decimal? priceFrom, decimal? priceTo, long? purchaseCurrencyId,
        long specificForSiteId, bool showSiteSpecificTemplatesOnly) =>
        (await EntityStore.ListAsync<OSiteThemeTemplate>(t => (authorAccountId <= 0 || t.AuthorAccountId == authorAccountId) &&
            (authorContactId <= 0 || t.AuthorContactId == authorContactId) && (status == null || t.Status == status) &&
            t.Name.MatchesKeywords(nameKeywords) && (priceFrom == null || t.Price >= priceFrom) && (priceTo == null || t.Price <= priceTo) &&
            (!(purchaseCurrencyId > 0) || t.PurchaseCurrencyId == purchaseCurrencyId) &&
            (showSiteSpecificTemplatesOnly ? t.SpecificForSiteId == specificForSiteId && specificForSiteId > 0
                : t.SpecificForSiteId <= 0 || t.SpecificForSiteId == specificForSiteId)))
        .OrderBy(t => t.Name).Page<OSiteThemeTemplate, OSiteThemeTemplateCollection>(pageIndex, pageSize);

    /// <summary>
    /// The template is stored as given and no status or author is set here, so it appears in the
    /// platform list only if the caller sets Approved and the platform author.
    /// </summary>
    public static Task<OSiteThemeTemplate> CreateTemplateAsync(OSiteThemeTemplate template) => EntityStore.InsertAsync(template);
    public static Task<OSiteThemeTemplate> UpdateTemplateAsync(OSiteThemeTemplate template) => EntityStore.UpdateAsync(template);
    public static Task<bool> DeleteTemplateAsync(long templateId) => EntityStore.DeleteAsync<OSiteThemeTemplate>(templateId);
}
