/*
 * Checks campaign ids and account ids before handing campaign reads, writes, deletions and
 * enrolment changes to CampaignCommand. Invalid ids return null, false or an empty collection
 * without a store call, except for bulk deletion, which passes its arguments straight through.
 */
using TorroZo;
using TorroZo.Common.Marketing;
using TorroZo.Data.Marketing;
using System.Threading.Tasks;

namespace TorroZo.Core.Marketing;

public static class CampaignManager
{
    public static async Task<Campaign> GetCampaignAsync(long campaignId) =>
        campaignId > 0 ? await CampaignCommand.GetCampaignAsync(campaignId) : null;

    public static Task<CampaignCollection> GetCampaignsAsync(CampaignQuery query) =>
        query?.AccountId > 0 ? CampaignCommand.GetCampaignsAsync(query) : Task.FromResult(new CampaignCollection());

    public static Task<Campaign> CreateNewCampaignAsync(Campaign campaign) =>
        campaign?.AccountId > 0 ? CampaignCommand.CreateNewCampaignAsync(campaign) : Task.FromResult<Campaign>(null);

    public static Task<Campaign> UpdateCampaignAsync(Campaign campaign) =>
        campaign?.AccountId > 0 && campaign.Id > 0
            ? CampaignCommand.UpdateCampaignAsync(campaign)
            : Task.FromResult<Campaign>(null);

    public static Task<bool> DeleteCampaignAsync(long campaignId) =>
        campaignId > 0 ? CampaignCommand.DeleteCampaignAsync(campaignId) : Task.FromResult(false);

    /// <summary>
    /// Nothing is checked here; any account or id checks, and the count returned, come from
    /// CampaignCommand.
    /// </summary>
    public static async Task<int> DeleteCampaignsAsync(long accountId, long[] campaignIds)
        => await CampaignCommand.DeleteCampaignsAsync(accountId, campaignIds);

    public static Task<CampaignAssociationResult> EnrollAsync(long campaignId,
        long[] contactIds = null, long[] customerIds = null, long[] leadIds = null, long[] targetIds = null,
        bool skipIfAnyFailed = true) =>
        campaignId > 0
            ? CampaignCommand.EnrollAsync(campaignId, contactIds, customerIds, leadIds, targetIds, skipIfAnyFailed)
            : Task.FromResult<CampaignAssociationResult>(null);

    public static Task<CampaignAssociationResult> DisenrollAsync(long campaignId,
        long[] contactIds = null, long[] customerIds = null, long[] leadIds = null, long[] targetIds = null,
        bool skipIfAnyFailed = true) =>
        campaignId > 0
            ? CampaignCommand.DisenrollAsync(campaignId, contactIds, customerIds, leadIds, targetIds,
                skipIfAnyFailed)
            : Task.FromResult<CampaignAssociationResult>(null);
}
