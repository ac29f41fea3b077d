using DnsClient;
using MimeKit;
using SendGrid.Helpers.Mail;
using TorroZo.Common.Messaging;

namespace TorroZo.Extensions;

public static class MailMessageCourierExtensions
{
    /// <summary>
    /// The couriers that carry the written MIME message to its recipients: one per recipient domain,
    /// each with a search index id of its own, the domain's bare addresses and its MX hosts by preference.
    /// </summary>
    public static async Task<List<TorroZoMailMessageCourier>> GenerateCouriersAsync(this MimeMessage message, byte[] rawMessage,
        string sender, IEnumerable<string> recipients, TorroZoMessageBackendStorageType storageType,
        TorroZoMessagePurpose purpose = TorroZoMessagePurpose.Unknown)
    {
        var couriers = new List<TorroZoMailMessageCourier>();
        foreach (var domain in (recipients ?? []).Where(r => r.IsNotNullOrEmpty())
                     .SelectMany(r => InternetAddressList.TryParse(r, out var list) ? list.Mailboxes : []).GroupBy(a => a.Domain.ToLowerInvariant()))
        {
            var mx = await OeCore.Instance.DnsLookup.QueryAsync(domain.Key, QueryType.MX);
            couriers.Add(new TorroZoMailMessageCourier
            {
                SearchIndexId = Guid.NewGuid().ToString("N"), OriginalSender = sender, Recipients = domain.Select(a => a.ToString()).ToList(),
                OriginalMessage = rawMessage, Purpose = purpose, CreatedOnUtc = DateTime.UtcNow, Status = EntityStatus.Active,
                MxDeliveryRecord = new MxDeliveryRecord { MatchedRecipients = domain.Select(a => a.Address).ToList() },
                MxRecipientHostsAvailable = mx.Answers.MxRecords().OrderBy(r => r.Preference).Select(r => r.Exchange.Value.TrimEnd('.')).ToList()
            });
        }

        return couriers;
    }

    public static MailboxAddress ToMailboxAddress(this EmailAddress address) => new(address.Name, address.Email);
}

public static class MailDispatchExtensions
{
    /// <summary>The start of the day, moved by the given days: the lower bound of "same day" index queries.</summary>
    public static DateTime DateTimeToTorroZoTimestamp(this DateTime time, int daysToAdd = 0) => time.Date.AddDays(daysToAdd);

    public static async Task<MimeMessage> FromBytesAsync(this MimeMessage _, byte[] payload) =>
        payload == null ? null : await MimeMessage.LoadAsync(new MemoryStream(payload));
}
