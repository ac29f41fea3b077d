/*
 * Thin EntityStore wrappers for business events: single-record create, read, update and delete, a
 * bulk delete limited to one owner, and keyword-filtered paged listing.
 */
using TorroZo.Common.Directory;

namespace TorroZo.Data.BusinessEvents;

public static class BusinessEventCommand
{
    public static Task<BusinessEvent> GetBusinessEventAsync(long id) => EntityStore.GetAsync<BusinessEvent>(id);

    public static Task<BusinessEvent> CreateBusinessEventAsync(BusinessEvent businessEvent) => EntityStore.InsertAsync(businessEvent);

    public static Task<BusinessEvent> UpdateBusinessEventAsync(BusinessEvent businessEvent) => EntityStore.UpdateAsync(businessEvent);

    public static Task<bool> DeleteBusinessEventAsync(long id) => EntityStore.DeleteAsync<BusinessEvent>(id);

    /// <summary>Deletes only the owner's events; returns how many went.</summary>
    public static Task<int> DeleteBusinessEventsAsync(long ownerAccountId, long[] ids) =>
        EntityStore.DeleteManyAsync<BusinessEvent>(ids, e => e.OwnerAccountId == ownerAccountId);

    /// <summary>
    /// An OwnerAccountId of zero or below lists events of every owner. Keyword matching on the name
    /// is applied before paging.
    /// </summary>
    public static async Task<BusinessEventCollection> GetBusinessEventsAsync(BusinessEventQuery query) =>
        (await EntityStore.ListAsync<BusinessEvent>(e => (query.OwnerAccountId <= 0 || e.OwnerAccountId == query.OwnerAccountId)
            && e.Name.MatchesKeywords(query.NameKeywords)))
        .Page<BusinessEvent, BusinessEventCollection>(query.PageIndex, query.PageSize);
}
