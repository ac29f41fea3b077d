/*
 * Finds, releases and deletes quarantined mail couriers, each keyed by search index id and by
 * whether it was dropped. A courier counts as quarantined while its status is not Submitted, so
 * releasing it by setting Submitted removes it from every query here.
 */
using TorroZo.Common.Messaging;

namespace TorroZo.Data.Messaging;

public static partial class MessageCommand
{
    /// <summary>
    /// When several couriers match, the first one listed is taken.
    /// </summary>
    public static async Task<TorroZoMailMessageCourier> GetQuarantinedMessageAsync(string searchIndexId, bool fromDropped) =>
        (await EntityStore.ListAsync<TorroZoMailMessageCourier>(c => c.SearchIndexId == searchIndexId && c.IsDropped == fromDropped &&
            c.Status != EntityStatus.Submitted)).FirstOrDefault();

    /// <summary>The mailbox's quarantined (or dropped) mail received from the given time on, newest first.</summary>
    public static async Task<TorroZoMailMessageCourierCollection> GetTorroZoMailQuarantinedMessagesAsync(int pageIndex, int pageSize,
        string recipientMailbox, DateTime? receivedOnUtcFrom, bool searchDroppedEmails) =>
        (await EntityStore.ListAsync<TorroZoMailMessageCourier>(c => c.IsDropped == searchDroppedEmails && c.Status != EntityStatus.Submitted &&
            (recipientMailbox.IsNullOrEmpty() || string.Equals(c.RecipientMailbox, recipientMailbox, StringComparison.OrdinalIgnoreCase)) &&
            (receivedOnUtcFrom == null || c.ReceivedOnUtc >= receivedOnUtcFrom)))
        .OrderByDescending(c => c.ReceivedOnUtc).Page<TorroZoMailMessageCourier, TorroZoMailMessageCourierCollection>(pageIndex, pageSize);

    /// <summary>Releases the message: it leaves the quarantine, submitted for delivery.</summary>
    public static async Task<bool> RedeliverQuarantinedMessageAsync(string searchIndexId, bool fromDropped)
    {
        var courier = await GetQuarantinedMessageAsync(searchIndexId, fromDropped);
        if (courier == null) return false;
        courier.Status = EntityStatus.Submitted;
        return await EntityStore.UpdateAsync(courier) != null;
    }

    /// <summary>
    /// False when no quarantined courier matches, in which case delete is never called.
    /// </summary>
    public static async Task<bool> DeleteQuarantinedMessageAsync(string searchIndexId, bool fromDropped) =>
        await GetQuarantinedMessageAsync(searchIndexId, fromDropped) is { } courier && await EntityStore.DeleteAsync<TorroZoMailMessageCourier>(courier.Id);
}
