/*
 * Stores campaigns and campaign types, and moves contact, customer, lead and target ids onto and
 * off a campaign's four id lists. Enroll and Disenroll share AssociateAsync. It first collects
 * planned changes and failures for all four lists, then applies them together and saves the
 * campaign with one update. Deleting several campaigns is limited to the given account.
 */
using TorroZo.Common.Customers;
using TorroZo.Common.Marketing;
using TorroZo.Common.Users;

namespace TorroZo.Data.Marketing;

public static class CampaignCommand
{
    public static Task<Campaign> GetCampaignAsync(long campaignId) => EntityStore.GetAsync<Campaign>(campaignId);

    public static async Task<CampaignCollection> GetCampaignsAsync(CampaignQuery query) =>
        (await EntityStore.ListAsync<Campaign>(c => c.AccountId == query.AccountId && c.Name.MatchesKeywords(query.NameKeywords)))
        .Page<Campaign, CampaignCollection>(query.PageIndex, query.PageSize);

    public static Task<Campaign> CreateNewCampaignAsync(Campaign campaign) => EntityStore.InsertAsync(campaign);

    public static Task<Campaign> UpdateCampaignAsync(Campaign campaign) => EntityStore.UpdateAsync(campaign);

    public static Task<bool> DeleteCampaignAsync(long campaignId) => EntityStore.DeleteAsync<Campaign>(campaignId);

    /// <summary>
    /// The predicate limits the deletion to campaigns of the given account.
    /// </summary>
    public static Task<int> DeleteCampaignsAsync(long accountId, long[] campaignIds) =>
        EntityStore.DeleteManyAsync<Campaign>(campaignIds, c => c.AccountId == accountId);

    public static Task<CampaignAssociationResult> EnrollAsync(long campaignId, long[] contactIds, long[] customerIds,
        long[] leadIds, long[] targetIds, bool skipIfAnyFailed) =>
        AssociateAsync(campaignId, contactIds, customerIds, leadIds, targetIds, skipIfAnyFailed, true);

    public static Task<CampaignAssociationResult> DisenrollAsync(long campaignId, long[] contactIds, long[] customerIds,
        long[] leadIds, long[] targetIds, bool skipIfAnyFailed) =>
        AssociateAsync(campaignId, contactIds, customerIds, leadIds, targetIds, skipIfAnyFailed, false);

    /// <summary>
    /// Adds the ids to the campaign's lists, or removes them. An id is failed when its record is
    /// missing (on enrol) or not enrolled (on disenrol); with skipIfAnyFailed one failure changes nothing.
    /// </summary>
    private static async Task<CampaignAssociationResult> AssociateAsync(long campaignId, long[] contactIds, long[] customerIds,
        long[] leadIds, long[] targetIds, bool skipIfAnyFailed, bool enroll)
    {
        var campaign = await GetCampaignAsync(campaignId);
        // A missing campaign gives an empty result, with none of the ids listed as failed.
        if (campaign == null) return new CampaignAssociationResult();
        var result = new CampaignAssociationResult();
        var changes = new List<(List<long> list, long id)>();
        async Task CollectAsync<T>(List<long> list, long[] ids) where T : BaseEntity
        {
            // On enrol, an id already on the list is neither changed nor failed, and an id whose
            // record is missing fails. On disenrol, any id not on the list fails. For example,
            // enrolling contacts [1, 2] when 1 is already on the list and 2 exists plans only 2.
            foreach (var id in ids ?? [])
                if (enroll ? !list.Contains(id) && await EntityStore.GetAsync<T>(id) != null : list.Contains(id))
                    changes.Add((list, id));
                else if (enroll ? !list.Contains(id) : true)
                    result.FailedIds.Add(id);
        }

        await CollectAsync<Contact>(campaign.ContactIds, contactIds);
        await CollectAsync<Customer>(campaign.CustomerIds, customerIds);
        await CollectAsync<Lead>(campaign.LeadIds, leadIds);
        await CollectAsync<Target>(campaign.TargetIds, targetIds);
        // Returning here, before any list changes or the save, makes skipIfAnyFailed
        // all-or-nothing. Without the flag, the valid changes are applied and Succeeded is false.
        if (skipIfAnyFailed && result.FailedIds.Count > 0) return result;
        foreach (var (list, id) in changes)
            if (enroll) list.Add(id);
            else list.Remove(id);
        await UpdateCampaignAsync(campaign);
        // AffectedCount counts the planned changes, and the save above runs even when there are
        // none.
        result.AffectedCount = changes.Count;
        result.Succeeded = result.FailedIds.Count == 0;
        return result;
    }
}

public static class CampaignTypeCommand
{
    public static Task<CampaignType> GetCampaignTypeAsync(long id) => EntityStore.GetAsync<CampaignType>(id);

    public static async Task<CampaignTypeCollection> GetCampaignTypesAsync(CampaignTypeQuery query) =>
        (await EntityStore.ListAsync<CampaignType>(t => t.AccountId == query.AccountId
            && (query.UserRoleId == 0 || t.UserRoleId == query.UserRoleId)))
        .Page<CampaignType, CampaignTypeCollection>(query.PageIndex, query.PageSize);

    public static Task<CampaignType> CreateNewCampaignTypeAsync(CampaignType type) => EntityStore.InsertAsync(type);

    public static Task<CampaignType> UpdateCampaignTypeAsync(CampaignType type) => EntityStore.UpdateAsync(type);

    /// <summary>
    /// True when at least one type was deleted.
    /// </summary>
    public static async Task<bool> DeleteCampaignTypesAsync(long[] ids) =>
        await EntityStore.DeleteManyAsync<CampaignType>(ids) > 0;
}
