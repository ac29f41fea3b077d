using TorroZo.Data.Messaging;

namespace TorroZo.Common.Messaging;

/// <summary>An e-mail on its way; quarantined inbound mail is kept by its search index id.</summary>
public class TorroZoMailMessageCourier : BaseEntity, IPlatformIndexModel
{
    public string SearchIndexId { get; set; }
    public string RecipientMailbox { get; set; }
    public DateTime ReceivedOnUtc { get; set; }
    /// <summary>Kept in the dropped-mail store rather than the quarantine.</summary>
    public bool IsDropped { get; set; }
    /// <summary>The stored message the courier delivers; marked sent when delivered and RequireMarkAsSentIfSuccessful.</summary>
    public long TorroZoMessageId { get; set; }
    public bool RequireMarkAsSentIfSuccessful { get; set; }
    public string OriginalSender { get; set; }
    public List<string> Recipients { get; set; } = new();
    /// <summary>The MIME message as sent (left out of the queued copy).</summary>
    public byte[] OriginalMessage { get; set; }
    public TorroZoMessagePurpose Purpose { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    /// <summary>The Message-Id of the stored message this courier (re)sends.</summary>
    public string OriginalEmailResentMessageId { get; set; }
    /// <summary>The hosts that receive mail for the recipients' domain, tried in turn (set by the courier's worker).</summary>
    public List<string> MxRecipientHostsAvailable { get; set; } = new();
    public MxDeliveryRecord MxDeliveryRecord { get; set; }
    public List<TorroZoDispatchResult> DispatchResults { get; set; } = new();
    public bool IsDispatchResultSaved { get; set; }
    public DateTime UpdatedDateUtc { get; set; }

    public void AddDispatchAttemptResult(TorroZoDispatchResult dispatchResult) => DispatchResults.Add(dispatchResult);

    public Task<TorroZoMessage> GetOriginalMessageObjectAsync() => DataManager.FindById<TorroZoMessage>(TorroZoMessageId);
}
