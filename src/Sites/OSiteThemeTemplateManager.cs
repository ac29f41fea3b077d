/*
 * Manages theme templates. Platform and filtered template lists pass straight through to the
 * template command. Create, update and delete check their input first and return null or false
 * instead of calling the command when it fails.
 */
using System.Threading.Tasks;
using TorroZo.Common.Boilerplate;
using TorroZo.Common.Sites;
using TorroZo.Data.Sites;

namespace TorroZo.Core.Sites;

public class OSiteThemeTemplateManager
{
    public static Task<OSiteThemeTemplateCollection> GetPlatformTemplatesAsync(bool skipCache = false)
    {
        return OSiteThemeTemplateCommand.GetPlatformTemplatesAsync(skipCache);
    }

    /// <summary>
    /// Unless another status is given, the list is filtered to approved templates; all other
    /// filters go to the command unchanged.
    /// </summary>
    public static Task<OSiteThemeTemplateCollection> GetTemplatesAsync(int pageIndex,
        int pageSize, long authorAccountId,
        long authorContactId,
        EntityStatus? entityStatus = EntityStatus.Approved, string nameKeywords = null,
        decimal? priceFrom = null, decimal? priceTo = null, long? purchaseCurrencyId = null,
        long specificForSiteId = 0, bool showSiteSpecificTemplatesOnly = false)
    {
        return OSiteThemeTemplateCommand.GetTemplatesAsync(pageIndex, pageSize, authorAccountId, authorContactId,
            entityStatus, nameKeywords, priceFrom, priceTo, purchaseCurrencyId, specificForSiteId,
            showSiteSpecificTemplatesOnly);
    }

    public static Task<OSiteThemeTemplate> CreateTemplateAsync(OSiteThemeTemplate template)
    {
        // Creation needs positive author contact and account ids and a non-empty name; the
        // template id itself is not checked.
        if (template?.AuthorContactId > 0 && template?.AuthorAccountId > 0 && template != null &&
            template.Name.IsNotNullOrEmpty())
        {
            return OSiteThemeTemplateCommand.CreateTemplateAsync(template);
        }

        return Task.FromResult<OSiteThemeTemplate>(null);
    }

    public static Task<OSiteThemeTemplate> UpdateTemplateAsync(OSiteThemeTemplate template)
    {
        // Update adds a positive Id to the creation rules; the pattern { Id: > 0 } also rules out
        // a null template.
        if (template is { Id: > 0 } && template?.AuthorContactId > 0 && template?.AuthorAccountId > 0 &&
            template != null && template.Name.IsNotNullOrEmpty())
        {
            return OSiteThemeTemplateCommand.UpdateTemplateAsync(template);
        }

        return Task.FromResult<OSiteThemeTemplate>(null);
    }

    public static Task<bool> DeleteTemplateAsync(long templateId)
    {
        // Non-positive ids return false without calling the command.
        if (templateId > 0)
        {
            return OSiteThemeTemplateCommand.DeleteTemplateAsync(templateId);
        }

        return Task.FromResult(false);
    }
}
