/*
 * Thin pass-through layer over BusinessEventCommand for reading, creating, updating, deleting and
 * querying business events. Every call except update forwards its arguments unchanged, and batch
 * deletion is scoped by the owner account and returns the int given by the data layer.
 */
using TorroZo.Common.Directory;
using TorroZo.Data.BusinessEvents;

namespace TorroZo.Core.BusinessEvents;

public class BusinessEventManager
{
    public static Task<BusinessEvent> GetBusinessEventAsync(long businessEventId)
    {
        return BusinessEventCommand.GetBusinessEventAsync(businessEventId);
    }

    public static Task<BusinessEvent> CreateBusinessEventAsync(BusinessEvent businessEvent)
    {
        return BusinessEventCommand.CreateBusinessEventAsync(businessEvent);
    }

    public static Task<BusinessEvent> UpdateBusinessEventAsync(BusinessEvent businessEvent)
    {
        // An event without a positive Id is treated as not yet stored, so update yields null
        // instead of calling the data layer.
        if (businessEvent.Id <= 0)
        {
            return Task.FromResult<BusinessEvent>(null);
        }

        return BusinessEventCommand.UpdateBusinessEventAsync(businessEvent);
    }

    public static Task<bool> DeleteBusinessEventAsync(long businessEventId)
    {
        return BusinessEventCommand.DeleteBusinessEventAsync(businessEventId);
    }

    public static Task<int> DeleteBusinessEventsAsync(long ownerAccountId, long[] businessEventIds)
    {
        return BusinessEventCommand.DeleteBusinessEventsAsync(ownerAccountId, businessEventIds);
    }

    public static Task<BusinessEventCollection> GetBusinessEventsAsync(BusinessEventQuery query)
    {
        return BusinessEventCommand.GetBusinessEventsAsync(query);
    }
}
