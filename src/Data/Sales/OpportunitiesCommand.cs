/*
 * Stores and reads opportunities; bulk delete and listing are limited to one owner account.
 */
using TorroZo.Common.Sales;

namespace TorroZo.Data.Sales;

public static class OpportunitiesCommand
{
    public static Task<Opportunity> GetOpportunityAsync(long id) => EntityStore.GetAsync<Opportunity>(id);

    public static Task<Opportunity> CreateOpportunityAsync(Opportunity opportunity) => EntityStore.InsertAsync(opportunity);

    public static Task<Opportunity> UpdateOpportunityAsync(Opportunity opportunity) => EntityStore.UpdateAsync(opportunity);

    public static Task<bool> DeleteOpportunityAsync(long id) => EntityStore.DeleteAsync<Opportunity>(id);

    /// <summary>Deletes those of the ids that belong to the owner account; returns how many.</summary>
    public static Task<int> DeleteOpportunitysAsync(long ownerAccountId, long[] ids) =>
        EntityStore.DeleteManyAsync<Opportunity>(ids, o => o.OwnerAccountId == ownerAccountId);

    /// <summary>
    /// The owner account always filters, the name must match the keywords, a null status means any,
    /// and the result is paged by the query's index and size.
    /// </summary>
    public static async Task<OpportunityCollection> GetOpportunitiesAsync(OpportunityQuery query) =>
        (await EntityStore.ListAsync<Opportunity>(o => o.OwnerAccountId == query.OwnerAccountId
            && o.Name.MatchesKeywords(query.NameKeywords) && (query.Status == null || o.Status == query.Status)))
        .Page<Opportunity, OpportunityCollection>(query.PageIndex, query.PageSize);
}
