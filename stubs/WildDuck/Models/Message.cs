// Replacement of the maker's TorroZo.Restme.WildDuck client: message models.
namespace TorroZo.Restme.WildDuck.Models.Message
{
    public class WdMessageAddress
    {
        public string Address { get; set; }
        public string Name { get; set; }
    }

    public class WdMessageBaseInfo
    {
        public long Id { get; set; }
        public string Mailbox { get; set; }
        public string Subject { get; set; }
        public WdMessageAddress From { get; set; }
        public List<WdMessageAddress> To { get; set; }
        public List<WdMessageAddress> Cc { get; set; }
        public bool Attachments { get; set; }
        public DateTime Date { get; set; }
        public string Intro { get; set; }
        public bool Seen { get; set; }
    }

    public class WdAttachmentInfo
    {
        public string Id { get; set; }
        public string Filename { get; set; }
        public string ContentType { get; set; }
        public long Size { get; set; }
    }

    public class WdMessageDetail : WdMessageBaseInfo
    {
        public string Text { get; set; }
        public List<string> Html { get; set; }
        public new List<WdAttachmentInfo> Attachments { get; set; }
    }

    public class WdMessageRef
    {
        public long Id { get; set; }
        public string Mailbox { get; set; }
        public long Size { get; set; }
    }
}

namespace TorroZo.Restme.WildDuck.Models.Message.TransferObjects
{
    using TorroZo.Restme.WildDuck.Models.Message;

    public class GetMessagesRequest
    {
        public int? Limit { get; set; }
        public int Page { get; set; }
        public string Mailbox { get; set; }
        public string User { get; set; }
        public string Next { get; set; }
        public string Previous { get; set; }
        public string Order { get; set; }
        public bool? Unseen { get; set; }
        public bool? MetaData { get; set; }
        public bool? ThreadCounters { get; set; }
    }

    public class DeleteMessageRequest
    {
        public string Mailbox { get; set; }
        public long Id { get; set; }
    }

    public class UploadAttachment
    {
        public string Filename { get; set; }
        public string ContentType { get; set; }
        /// <summary>base64</summary>
        public string Content { get; set; }
    }

    public class UploadMessageRequest
    {
        public string Subject { get; set; }
        public WdMessageAddress From { get; set; }
        public List<WdMessageAddress> To { get; set; } = new();
        public List<WdMessageAddress> Cc { get; set; } = new();
        public string Text { get; set; }
        public string Html { get; set; }
        public bool Unseen { get; set; }
        public bool Draft { get; set; }
        public List<UploadAttachment> Attachments { get; set; } = new();
    }

    /// <summary>Message is the id list ("1,2" or "1:*"); MoveTo a mailbox id.</summary>
    public class UpdateMessageRequest
    {
        public string Message { get; set; }
        public bool? Seen { get; set; }
        public string MoveTo { get; set; }
    }

    public class SubmitStoredMessageRequest;

    public class DeleteMessagesResult : WdResult;

    public class UploadMessageResult : WdResult
    {
        public WdMessageRef Message { get; set; }
    }

    public class UpdateMessageResult : WdResult
    {
        public string Id { get; set; }
        public object Updated { get; set; }
    }

    public class SubmitStoredMessageResult : WdResult
    {
        public WdMessageRef Message { get; set; }
    }
}
