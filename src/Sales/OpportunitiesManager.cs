/*
 * Exposes opportunity lookup, create, update, single and bulk delete, and query operations as
 * static async methods that await the matching OpportunitiesCommand call and return its result
 * unchanged; only the update path checks its input first.
 */
using TorroZo.Common.Sales;
using TorroZo.Data.Sales;

namespace TorroZo.Core.Sales;

public class OpportunitiesManager
{
    public static async Task<Opportunity> GetOpportunityAsync(long opportunityId)
    {
        return await OpportunitiesCommand.GetOpportunityAsync(opportunityId);
    }


    public static async Task<Opportunity> CreateOpportunityAsync(Opportunity opportunity )
    {
        return await OpportunitiesCommand.CreateOpportunityAsync(opportunity);
    }

    public static async Task<Opportunity> UpdateOpportunityAsync(Opportunity opportunity)
    {
        // An opportunity whose Id is 0 or negative has not been stored, so the command is skipped
        // and the caller gets null rather than an update result.
        return opportunity.Id > 0 ? await OpportunitiesCommand.UpdateOpportunityAsync(opportunity) : await Task.FromResult((Opportunity)null);
    }

    public static async Task<bool> DeleteOpportunityAsync(long opportunityId)
    {
        return await OpportunitiesCommand.DeleteOpportunityAsync(opportunityId);
    }
    public static async Task<int> DeleteOpportunitysAsync(
       long ownerAccountId,
       long[] opportunityIds)
    {
        return await OpportunitiesCommand.DeleteOpportunitysAsync(ownerAccountId, opportunityIds);
    }
    public static async Task<OpportunityCollection> GetOpportunitysAsync(OpportunityQuery query)
    {
        return await OpportunitiesCommand.GetOpportunitiesAsync(query);
    }
}
