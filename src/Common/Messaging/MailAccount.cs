namespace TorroZo.Common.Messaging;

/// <summary>A platform mailbox; IntegratedMailAccountUserId is its user on the mail server.</summary>
public class MailAccount : BaseEntity
{
    public string Name { get; set; }
    public string DisplayName { get; set; }
    public string EmailAddress { get; set; }
    public string LoginPassword { get; set; }
    public bool IsExternalAccount { get; set; }
    public string IntegratedMailAccountUserId { get; set; }
    public long OwnerAccountId { get; set; }
    public long OwnerUserId { get; set; }
    public long DomainId { get; set; }
    /// <summary>Users, of any account, the mailbox is shared with.</summary>
    public List<long> AuthorizedUserIds { get; set; } = new();
    public DateTime CreatedOnUtc { get; set; }
    public DateTime? LastSpamReportSentOnUtc { get; set; }
}
