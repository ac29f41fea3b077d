/*
 * Returns the languages enabled for a site or an account, adding the account's default language as
 * an association when none exist yet, and writes new association lists. A positive SiteId selects
 * the site path and otherwise the account path is used. Both paths read first; on an empty result
 * they look up the owning account, associate its DefaultLanguageId and read again. A batch update
 * falls back to that same read when the write returns nothing, and the two Associate methods check
 * their inputs before reaching LanguageCommand.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Directory;
using TorroZo.Common.Sites;
using TorroZo.Core.Accounts;
using TorroZo.Core.Sites;
using TorroZo.Data.Languages;
using System.Linq;
using System.Threading.Tasks;

namespace TorroZo.Core.Languages;

public class LanguageManager
{
    public static Task<LanguageCollection> GetAllLanguagesInSystemAsync()
    {
        return LanguageCommand.GetAllLanguagesInSystemAsync();
    }

    public static async Task<LanguageCollection> GetEnabledLanguagesAsync(LanguageAssociationData request)
    {
        var result = new LanguageCollection();
        // A null request or a non-positive AccountId gives an empty collection without any store
        // call.
        if (!(request?.AccountId > 0))
        {
            return result;
        }

        OSite loadedSite;
        TorroZoAccount loadedAccount;
        if (request.SiteId > 0)
        {
            result = await LanguageCommand.GetEnabledLanguagesBySiteAsync(request.SiteId);
            if (result?.Count > 0)
                return result;
            // Reached only when the site has no enabled languages; the site is loaded to find the
            // account whose default language is used.
            loadedSite = await OSiteManager.GetSiteAsync(request.SiteId);
            // The site's language fallback comes from the site's own account.
            if (loadedSite != null && loadedSite.Id > 0 && loadedSite?.AccountId > 0)
            {
                loadedAccount = await AccountManager.GetAccountAsync(loadedSite.AccountId, false);
                // If the account has no positive DefaultLanguageId, association is skipped and
                // result keeps the value from the first read.
                var isAccountAssociated = loadedAccount?.DefaultLanguageId > 0;
                if (isAccountAssociated)
                {
                    isAccountAssociated =
                        (await AssociateLanguageToSiteAsync(request.SiteId,
                            [loadedAccount.DefaultLanguageId]))?.Count > 0;
                }

                // The second read runs only if the association returned at least one language.
                if (isAccountAssociated)
                {
                    result = await LanguageCommand.GetEnabledLanguagesBySiteAsync(request.SiteId);
                }
            }
        }
        else
        {
            result = await LanguageCommand.GetEnabledLanguagesByAccountAsync(request.AccountId);
            if (result?.Count > 0)
                return result;
            loadedAccount = await AccountManager.GetAccountAsync(request.AccountId, false);
            var isAccountAssociated = loadedAccount?.DefaultLanguageId > 0;
            if (isAccountAssociated)
            {
                isAccountAssociated =
                    (await AssociateLanguageToAccountAsync(request.AccountId,
                        [loadedAccount.DefaultLanguageId]))?.Count > 0;
            }

            if (isAccountAssociated)
            {
                result = await LanguageCommand.GetEnabledLanguagesByAccountAsync(request.AccountId);
            }
        }

        return result;
    }

    public static async Task<LanguageCollection> BatchUpdateLanguageAssociationAsync(LanguageAssociationData request)
    {
        var updateResult = new LanguageCollection();
        // The ids are taken before the AccountId check, and a null Languages list gives null ids,
        // which are handed to LanguageCommand as they are.
        var languageIds = request.Languages?.Select(item => item.Id).ToArray();
        if (request?.AccountId > 0)
        {
            if (request.SiteId > 0)
            {
                updateResult =
                    await LanguageCommand.AssociateLanguageToSiteAsync(request.SiteId, languageIds);
            }
            else
            {
                updateResult =
                    await LanguageCommand.AssociateLanguageToAccountAsync(request.AccountId, languageIds);
            }
        }

        // When nothing was written, because there is no account or the store returned nothing, the
        // currently enabled languages are returned instead, and that read may add the default
        // language.
        return updateResult?.Count > 0 ? updateResult : await GetEnabledLanguagesAsync(request);
    }

    public static Task<LanguageCollection> AssociateLanguageToAccountAsync(long accountId, long[] languageIds)
    {
        // Requires a positive id and at least one language id; otherwise an empty collection is
        // returned without calling the store.
        return accountId > 0 && languageIds?.Length > 0
            ? LanguageCommand.AssociateLanguageToAccountAsync(accountId, languageIds)
            : Task.FromResult(new LanguageCollection());
    }

    public static Task<LanguageCollection> AssociateLanguageToSiteAsync(long siteId, long[] languageIds)
    {
        return siteId > 0 && languageIds?.Length > 0
            ? LanguageCommand.AssociateLanguageToSiteAsync(siteId, languageIds)
            : Task.FromResult(new LanguageCollection());
    }
}
