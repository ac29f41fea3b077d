/*
 * A message record holds its creator, its sender, its title and content, its recipients and how
 * sending went. Recipients are persisted only as one delimited string. The derived
 * RecipientAddresses list is marked JsonIgnore, which is why Newtonsoft.Json is imported, so
 * Newtonsoft serialization writes only the string. Each read of that list splits the string again
 * through TorroZoMessageTemplate.SplitAddresses.
 */
using Newtonsoft.Json;

namespace TorroZo.Common.Messaging;

public class TorroZoMessage : BaseEntity
{
    public string Name { get; set; }
    public TorroZoMessageType MessageType { get; set; }
    public long CreatedByUserId { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public long AssociatedMessageTemplateId { get; set; }
    public long AssociatedJobId { get; set; }
    public string SenderAddress { get; set; }
    public string Title { get; set; }
    public string Content { get; set; }
    public bool IsHtmlContent { get; set; }
    public string RecipientAddressesInString { get; set; }
    /// <summary>The addresses of RecipientAddressesInString (split on ; and ,); null when there are none.</summary>
    [JsonIgnore] public List<string> RecipientAddresses => TorroZoMessageTemplate.SplitAddresses(RecipientAddressesInString);
    /// <summary>
    /// Cc and Bcc start as empty lists, while RecipientAddresses is null when the string holds no
    /// address.
    /// </summary>
    public List<string> CcAddresses { get; set; } = new();
    public List<string> BccAddresses { get; set; } = new();
    public bool IsSent { get; set; }
    public DateTime SentOnUtc { get; set; }
    public string ResponseContent { get; set; }
    public string MessageUid { get; set; }
    public string ContentHashKey { get; set; }
    public byte[] Payload { get; set; }
}
