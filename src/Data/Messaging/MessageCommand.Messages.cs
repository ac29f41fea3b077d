using Newtonsoft.Json.Linq;
using TorroZo.Common.Messaging;

namespace TorroZo.Data.Messaging;

/// <summary>Stored messages of every type (webhook payloads among them) under one kind.</summary>
public static partial class MessageCommand
{
    public static Task<TorroZoMessage> GetMessageAsync(long id) => EntityStore.GetAsync<TorroZoMessage>(id);

    /// <summary>0 or null filters match all; pageIndex is 0-based; rows come as T.</summary>
    public static async Task<TC> GetMessagesAsync<T, TC>(int pageIndex, int pageSize, TorroZoMessageType? messageType,
        long createdByUserId, long associatedTemplateId, EntityStatus? status, long associatedJobId)
        where T : TorroZoMessage where TC : BaseEntityCollection<T> =>
        (await EntityStore.ListAsync<TorroZoMessage>(m => (messageType == null || m.MessageType == messageType)
            && (createdByUserId <= 0 || m.CreatedByUserId == createdByUserId)
            && (associatedTemplateId <= 0 || m.AssociatedMessageTemplateId == associatedTemplateId)
            && (status == null || m.Status == status) && (associatedJobId <= 0 || m.AssociatedJobId == associatedJobId)))
        .Select(m => m as T ?? JToken.FromObject(m).ToObject<T>()).Page<T, TC>(pageIndex, pageSize);

    public static Task<TorroZoMessage> CreateNewMessageAsync(TorroZoMessage message) => EntityStore.InsertAsync(message);

    /// <summary>Marks the message sent now, keeping the response (a webhook's body, a dispatch's results).</summary>
    public static async Task<bool> MarkMessageAsSentAsync(long id, string responseContent) =>
        await EntityStore.ChangeAsync<TorroZoMessage>(id, m => (m.IsSent, m.SentOnUtc, m.ResponseContent) = (true, DateTime.UtcNow, responseContent)) != null;

    /// <summary>Keeps the message's MIME form (for its couriers' delivery), its Message-Id and a hash of it.</summary>
    public static Task SavePayloadAsync(long id, byte[] payload, string messageUid) =>
        EntityStore.ChangeAsync<TorroZoMessage>(id, m => (m.Payload, m.MessageUid, m.ContentHashKey) =
            (payload, messageUid, Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(payload))));
}
