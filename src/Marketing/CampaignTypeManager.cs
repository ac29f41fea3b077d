/*
 * Reads and maintains campaign types, and seeds a default set for an account whose query finds
 * none. Create and update both require a positive AccountId and a non-empty Name, and the seeding
 * loop goes through the same create check.
 */
using TorroZo.Common;
using TorroZo.Common.Marketing;
using TorroZo.Data.Marketing;
using SelsaBex.DefaultNames.Campaigns;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace TorroZo.Core.Marketing;

public static class CampaignTypeManager
{
    public static async Task<CampaignType> GetCampaignTypeAsync(long campaignTypeId)
        => await CampaignTypeCommand.GetCampaignTypeAsync(campaignTypeId);

    public static async Task<CampaignTypeCollection> GetCampaignTypesAsync(CampaignTypeQuery filters)
    {
        // A null store result is treated as an empty collection, so the seeding check and Add can
        // run.
        var types = await CampaignTypeCommand.GetCampaignTypesAsync(filters) ?? new CampaignTypeCollection();
        // Seeding is skipped when the query is scoped to a user role; only UserRoleId 0 triggers
        // it.
        if (types.Count == 0 && filters.UserRoleId == 0)
        {
            foreach (var defaultCampaignType in CampaignTypes.DefaultCampaignTypes)
            {
                var campaignType = await CreateNewCampaignTypeAsync(new CampaignType()
                {
                    AccountId = filters.AccountId,
                    Name = defaultCampaignType,
                    Status = EntityStatus.Active
                });
                // Only types that come back with a positive Id are added, so a failed creation
                // leaves that name out of the returned list.
                if (campaignType is {Id: > 0})
                    types.Add(campaignType);
            }
        }


        return types;
    }

    public static Task<CampaignType> CreateNewCampaignTypeAsync(CampaignType campaignType)
    {
        return campaignType?.AccountId > 0 && campaignType.Name.IsNotNullOrEmpty()
            ? CampaignTypeCommand.CreateNewCampaignTypeAsync(campaignType)
            : Task.FromResult<CampaignType>(null);
    }

    public static Task<CampaignType> UpdateCampaignType(CampaignType campaignType)
    {
        return campaignType?.AccountId > 0 && campaignType.Name.IsNotNullOrEmpty()
            ? CampaignTypeCommand.UpdateCampaignTypeAsync(campaignType)
            : Task.FromResult<CampaignType>(null);
    }

    public static Task<bool> DeleteCampaignTypes(IEnumerable<long> campaignTypeIds)
    {
        // Reuses the input when it is already an array; an empty set returns false without calling
        // the store.
        var campaignTypeIdArray = campaignTypeIds as long[] ?? campaignTypeIds.ToArray();
        return campaignTypeIdArray.Any()
            ? CampaignTypeCommand.DeleteCampaignTypesAsync(campaignTypeIdArray)
            : Task.FromResult(false);
    }
}
