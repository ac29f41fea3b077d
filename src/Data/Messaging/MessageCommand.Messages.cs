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
        where T : TorroZoMessage where TC : BaseEntityCollection<T>
    {
        var rows = (await EntityStore.ListAsync<TorroZoMessage>(m => (messageType == null || m.MessageType == messageType)
            && (createdByUserId <= 0 || m.CreatedByUserId == createdByUserId)
            && (associatedTemplateId <= 0 || m.AssociatedMessageTemplateId == associatedTemplateId)
            && (status == null || m.Status == status) && (associatedJobId <= 0 || m.AssociatedJobId == associatedJobId)))
            .Select(m => m as T ?? JToken.FromObject(m).ToObject<T>()).ToList();
        var result = Activator.CreateInstance<TC>();
        result.TotalRecordsCount = rows.Count;
        result.AddRange(pageSize > 0 ? rows.Skip(Math.Max(pageIndex, 0) * pageSize).Take(pageSize) : rows);
        return result;
    }

    public static Task<TorroZoMessage> CreateNewMessageAsync(TorroZoMessage message) => EntityStore.InsertAsync(message);

    /// <summary>Marks the message sent now, keeping the response (a webhook's body, a dispatch's results).</summary>
    public static async Task<bool> MarkMessageAsSentAsync(long id, string responseContent)
    {
        var message = await GetMessageAsync(id);
        if (message == null) return false;
        message.IsSent = true;
        message.SentOnUtc = DateTime.UtcNow;
        message.ResponseContent = responseContent;
        return await EntityStore.UpdateAsync(message) != null;
    }

    /// <summary>Keeps the message's MIME form (for its couriers' delivery), its Message-Id and a hash of it.</summary>
    public static async Task SavePayloadAsync(long id, byte[] payload, string messageUid)
    {
        if (id <= 0 || await GetMessageAsync(id) is not { } message) return;
        (message.Payload, message.MessageUid) = (payload, messageUid);
        message.ContentHashKey = Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(payload));
        await EntityStore.UpdateAsync(message);
    }
}
