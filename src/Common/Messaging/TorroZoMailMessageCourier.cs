namespace TorroZo.Common.Messaging;

/// <summary>An e-mail on its way; quarantined inbound mail is kept by its search index id.</summary>
public class TorroZoMailMessageCourier : BaseEntity
{
    public string SearchIndexId { get; set; }
    public string RecipientMailbox { get; set; }
    public DateTime ReceivedOnUtc { get; set; }
    /// <summary>Kept in the dropped-mail store rather than the quarantine.</summary>
    public bool IsDropped { get; set; }
}
