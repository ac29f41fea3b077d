/*
 * Thin data access for message senders. Create, update and delete pass straight to EntityStore,
 * and whatever the store returns comes back unchanged. The list query returns one account's
 * senders. A site or sales channel id of 0 or less, or a null sender or message type, leaves that
 * filter open.
 */
using TorroZo.Common.Messaging;

namespace TorroZo.Data.Messaging;

public static partial class MessageSenderCommand
{
    /// <summary>
    /// No defaults such as status or timestamps are set before the insert.
    /// </summary>
    public static Task<TorroZoMessageSender> CreateNewMessageSenderAsync(TorroZoMessageSender sender) => EntityStore.InsertAsync(sender);
    public static Task<TorroZoMessageSender> UpdateMessageSenderAsync(TorroZoMessageSender sender) => EntityStore.UpdateAsync(sender);
    public static Task<bool> DeleteMessageSenderAsync(long id) => EntityStore.DeleteAsync<TorroZoMessageSender>(id);

    /// <summary>An account's senders; 0 or null filters match all.</summary>
    public static async Task<TorroZoMessageSenderCollection> GetMessageSendersAsync(long accountId, long siteId, long salesChannelId,
        TorroZoMessageSenderType? senderType, TorroZoMessageType? messageType) =>
        (await EntityStore.ListAsync<TorroZoMessageSender>(s => s.AccountId == accountId
                && (siteId <= 0 || s.SiteId == siteId) && (salesChannelId <= 0 || s.SalesChannelId == salesChannelId)
                && (senderType == null || s.SenderType == senderType) && (messageType == null || s.MessageType == messageType)))
        .ToCollection<TorroZoMessageSender, TorroZoMessageSenderCollection>();
}
