/*
 * Keeps the system language list, seeded from .NET's neutral cultures, and the links that enable
 * languages for an account or a site. Both scopes share one LanguageAssociation kind, told apart
 * by ScopeType set from the two constants. Enabling replaces a scope's whole set: it deletes the
 * existing links, inserts the distinct ids and rereads the enabled list.
 */
using System.Globalization;
using TorroZo.Common.Directory;

namespace TorroZo.Data.Languages;

public static class LanguageCommand
{
    private const string Account = "Account", Site = "Site";

    /// <summary>The languages of .NET's culture data (English name, neutral culture), seeded at first use.</summary>
    public static async Task<LanguageCollection> GetAllLanguagesInSystemAsync() =>
        (await EntityStore.ListOrSeedAsync(() => CultureInfo.GetCultures(CultureTypes.NeutralCultures).Where(c => c.Name != "")
            .Select(c => new Language { Name = c.EnglishName, Culture = c.Name, Status = EntityStatus.Active })))
        .OrderBy(l => l.Name).ToCollection<Language, LanguageCollection>();

    private static async Task<LanguageCollection> EnabledAsync(string scope, long scopeId)
    {
        var ids = (await EntityStore.ListAsync<LanguageAssociation>(a => a.ScopeType == scope && a.ScopeId == scopeId))
            .Select(a => a.LanguageId).ToHashSet();
        // Linked ids with no matching language are dropped, and the order follows the system list,
        // which is sorted by name.
        return (await GetAllLanguagesInSystemAsync()).Where(l => ids.Contains(l.Id)).ToCollection<Language, LanguageCollection>();
    }

    private static async Task<LanguageCollection> AssociateAsync(string scope, long scopeId, long[] languageIds)
    {
        // The delete runs before the inserts, so the ids passed replace the set rather than add to
        // it. A null or empty array clears the scope, and a duplicate id is inserted once.
        await EntityStore.DeleteManyAsync<LanguageAssociation>(
            (await EntityStore.ListAsync<LanguageAssociation>(a => a.ScopeType == scope && a.ScopeId == scopeId)).Select(a => a.Id));
        foreach (var id in (languageIds ?? []).Distinct())
            await EntityStore.InsertAsync(new LanguageAssociation { ScopeType = scope, ScopeId = scopeId, LanguageId = id });
        return await EnabledAsync(scope, scopeId);
    }

    public static Task<LanguageCollection> GetEnabledLanguagesBySiteAsync(long siteId) => EnabledAsync(Site, siteId);
    public static Task<LanguageCollection> GetEnabledLanguagesByAccountAsync(long accountId) => EnabledAsync(Account, accountId);
    public static Task<LanguageCollection> AssociateLanguageToSiteAsync(long siteId, long[] languageIds) => AssociateAsync(Site, siteId, languageIds);
    public static Task<LanguageCollection> AssociateLanguageToAccountAsync(long accountId, long[] languageIds) => AssociateAsync(Account, accountId, languageIds);
}
