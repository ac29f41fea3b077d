using MimeKit;
using SendGrid.Helpers.Mail;
using TorroZo.Common.Messaging;

namespace TorroZo.Extensions;

public static class MailMessageCourierExtensions
{
    /// <summary>
    /// The couriers that carry the written MIME message to its recipients: one per recipient domain,
    /// each with a search index id of its own.
    /// </summary>
    public static Task<List<TorroZoMailMessageCourier>> GenerateCouriersAsync(this MimeMessage message, byte[] rawMessage,
        string sender, IEnumerable<string> recipients, TorroZoMessageBackendStorageType storageType,
        TorroZoMessagePurpose purpose = TorroZoMessagePurpose.Unknown) =>
        Task.FromResult((recipients ?? []).Where(r => r.IsNotNullOrEmpty())
            .GroupBy(r => r[(r.LastIndexOf('@') + 1)..].ToLowerInvariant())
            .Select(domain => new TorroZoMailMessageCourier
            {
                SearchIndexId = Guid.NewGuid().ToString("N"), OriginalSender = sender, Recipients = domain.ToList(),
                OriginalMessage = rawMessage, Purpose = purpose, CreatedOnUtc = DateTime.UtcNow, Status = EntityStatus.Active
            }).ToList());

    public static MailboxAddress ToMailboxAddress(this EmailAddress address) => new(address.Name, address.Email);
}

public static class MailDispatchExtensions
{
    /// <summary>The start of the day, moved by the given days: the lower bound of "same day" index queries.</summary>
    public static DateTime DateTimeToTorroZoTimestamp(this DateTime time, int daysToAdd = 0) => time.Date.AddDays(daysToAdd);

    public static async Task<MimeMessage> FromBytesAsync(this MimeMessage _, byte[] payload) =>
        payload == null ? null : await MimeMessage.LoadAsync(new MemoryStream(payload));
}
