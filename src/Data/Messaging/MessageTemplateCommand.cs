/*
 * Stores message templates and picks the one to send. Creation sets an Undefined status to Active
 * before inserting. The account lookup first keeps the Active templates of a workflow task, or of
 * a system action when the task id is 0 or less. It then picks the one that best fits the site and
 * channel. Its score ranks a template bound to both (3) over site only (2), channel only (1) and a
 * general one (0). The paged search filters by site, channel, message type and name keywords.
 */
using TorroZo.Common.Messaging;

namespace TorroZo.Data.Messaging;

public static partial class MessageTemplateCommand
{
    public static async Task<TorroZoMessageTemplate> CreateNewTemplateAsync(TorroZoMessageTemplate template)
    {
        // A null template returns null rather than throwing, so callers must check the result.
        if (template == null) return null;
        if (template.Status == EntityStatus.Undefined) template.Status = EntityStatus.Active;
        return await EntityStore.InsertAsync(template);
    }

    public static Task<TorroZoMessageTemplate> UpdateTemplateAsync(TorroZoMessageTemplate template) => EntityStore.UpdateAsync(template);
    public static Task<bool> DeleteTemplateAsync(long id) => EntityStore.DeleteAsync<TorroZoMessageTemplate>(id);
    /// <summary>
    /// This and the one-argument GetTemplateAsync below read the same record by id.
    /// </summary>
    public static Task<TorroZoMessageTemplate> GetTemplateByIdAsync(long id) => EntityStore.GetAsync<TorroZoMessageTemplate>(id);
    public static Task<TorroZoMessageTemplate> GetTemplateAsync(long id) => EntityStore.GetAsync<TorroZoMessageTemplate>(id);

    /// <summary>The account's active template of the task (when > 0) or else of the system action; the one of the given site and channel before a general one.</summary>
    public static async Task<TorroZoMessageTemplate> GetTemplateAsync(long accountId, long siteId, long salesChannelId,
        string systemDefinedActionId, long associatedWorkflowTaskId) =>
        (await EntityStore.ListAsync<TorroZoMessageTemplate>(t => t.AccountId == accountId && t.Status == EntityStatus.Active
                && (associatedWorkflowTaskId > 0 ? t.AssociatedWorkflowTaskId == associatedWorkflowTaskId : t.SystemDefinedActionId == systemDefinedActionId)
                && (siteId <= 0 || t.SiteId <= 0 || t.SiteId == siteId)
                && (salesChannelId <= 0 || t.SalesChannelId <= 0 || t.SalesChannelId == salesChannelId)))
        .OrderByDescending(t => (t.SiteId > 0 ? 2 : 0) + (t.SalesChannelId > 0 ? 1 : 0)).FirstOrDefault();

    /// <summary>
    /// Here a site or channel id above 0 matches only templates with exactly that id, so general
    /// templates (id 0) drop out, unlike the lookup above. A null MessageType matches every type.
    /// </summary>
    public static async Task<TorroZoMessageTemplateCollection> GetTemplatesAsync(TorroZoMessageTemplateQuery query) =>
        (await EntityStore.ListAsync<TorroZoMessageTemplate>(t => t.AccountId == query.AccountId
                && (query.SiteId <= 0 || t.SiteId == query.SiteId) && (query.SalesChannelId <= 0 || t.SalesChannelId == query.SalesChannelId)
                && (query.MessageType == null || t.MessageType == query.MessageType) && t.Name.MatchesKeywords(query.Keywords)))
        .Page<TorroZoMessageTemplate, TorroZoMessageTemplateCollection>(query.PageIndex, query.PageSize);
}
