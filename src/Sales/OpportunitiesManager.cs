using TorroZo.Common.Sales;
using TorroZo.Data.Sales;

namespace TorroZo.Core.Sales;

public class OpportunitiesManager
{
    /// <summary>
    /// Thin pass-through to the data layer with no argument checks of its own.
    /// </summary>
    public static async Task<Opportunity> GetOpportunityAsync(long Id)
    {
        return await OpportunitiesCommand.GetOpportunityAsync(Id);
    }


    public static async Task<Opportunity> CreateOpportunityAsync(Opportunity Opportunity )
    {
        return await OpportunitiesCommand.CreateOpportunityAsync(Opportunity);
    }

    public static async Task<Opportunity> UpdateOpportunityAsync(Opportunity Opportunity)
    {
        // Only an existing opportunity (Id > 0) is updated, otherwise null; a null argument
        // throws.
        return Opportunity.Id > 0 ? await OpportunitiesCommand.UpdateOpportunityAsync(Opportunity) : await Task.FromResult((Opportunity)null);
    }

    public static async Task<bool> DeleteOpportunityAsync(long OpportunityId)
    {
        return await OpportunitiesCommand.DeleteOpportunityAsync(OpportunityId);
    }
    public static async Task<int> DeleteOpportunitysAsync(
       long ownerAccountId,
       long[] OpportunityIds)
    {
        // Bulk delete scoped by owner account; returns the count the data layer reports.
        return await OpportunitiesCommand.DeleteOpportunitysAsync(ownerAccountId, OpportunityIds);
    }
    public static async Task<OpportunityCollection> GetOpportunitysAsync(OpportunityQuery query)
    {
        return await OpportunitiesCommand.GetOpportunitiesAsync(query);
    }
}
