/*
 * A sender name and address tied to an account, site and sales channel, set per sender type and
 * message type.
 */
namespace TorroZo.Common.Messaging;

public class TorroZoMessageSender : BaseEntity
{
    public long AccountId { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
    public TorroZoMessageSenderType SenderType { get; set; }
    public TorroZoMessageType MessageType { get; set; }
    public string SenderName { get; set; }
    public string SenderAddress { get; set; }
}
