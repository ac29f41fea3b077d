using System.Net.NetworkInformation;
using DnsClient;
using DnsClient.Protocol;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using Nest;
using TorroZo.Common.Messaging;
using TorroZo.Data.Messaging;
using TorroZo.Restme;
using PlatformIndex = TorroZo.Core.Searchers.PlatformIndex;

namespace TorroZo.Core.Messaging;

public class MailServerManager
{
    /// <summary>
    /// Tries each discovery URL in order and stops at the first non-empty reply containing a dot.
    /// Returns null only when the last reply is null or empty.
    /// </summary>
    public static async Task<string> GetCurrentServerIpAsync()
    {
        string ipAddress = string.Empty;
        // A configured list replaces these defaults entirely; they apply only when the setting is
        // null.
        string[] discoveryUrls = OeCore.Instance.PublicIpDiscoveryUrls ??
        [
            // Public-facing sites that reliably return the current caller IP
            "http://ifconfig.me",
            "https://icanhazip.com",
            "https://api.ipify.org"
        ];
        foreach (var discoverUrl in discoveryUrls)
        {
            var rest = new Rest(new Uri(discoverUrl), null, new RestConfig { OperationMode = default });
            ipAddress = await rest.GetAsync<string>();
            if (ipAddress.IsNotNullOrEmpty() && ipAddress.Contains('.')) break;
        }

        return ipAddress.IsNullOrEmpty() ? null : ipAddress;
    }

    public static Task<TorroZoMailServerCollection> GetAuthorizedMailServersByIpAsync(string myIp)
    {
        // A null or empty IP returns a completed null result without querying.
        if (!myIp.IsNotNullOrEmpty())
        {
            return Task.FromResult<TorroZoMailServerCollection>(null);
        }

        return MailServerCommand.GetAuthorizedMailServersByIpAsync(myIp);
    }

    public static Task<TorroZoMailServerCollection> GetAllAuthorizedMailServersAsync() =>
        MailServerCommand.GetAllAuthorizedMailServers();


    /// <summary>
    /// Returns null when a courier with the same resent id, the same recipients and the same
    /// content hash exists. Otherwise it returns the courier, and any exception returns it with
    /// IsDispatchResultSaved set to false.
    /// </summary>
    public static async Task<TorroZoMailMessageCourier> DispatchEmailMessageAsync(
        TorroZoMailMessageCourier courier, string serverFqdn,
        string currentIp)
    {
        try
        {
            #region Create MIMEMESSAGE FROM BYTE MESSAGE

            var message = await DataManager.FindById<TorroZoMessage>(courier.TorroZoMessageId) ?? throw new TorroZoException(
                $"unable to resolve the messageId [{courier.TorroZoMessageId}] for [{courier.SearchIndexId}]");
            // Filled before the lookup below, so a courier without a resent id is matched against
            // this message's uid.
            if (!courier.OriginalEmailResentMessageId.IsNotNullOrEmpty())
                courier.OriginalEmailResentMessageId = message.MessageUid;

            // Recipients must match in the same order, because SequenceEqual is order-sensitive.
            // The id comparison ignores case.
            var previouslySentCourier = (await MailMessageManager.GetPreviousResentMessageByAddressAsync(
                sender: courier.OriginalSender, message: courier.OriginalMessage)).Find(c => c
                .OriginalEmailResentMessageId.Equals(courier.OriginalEmailResentMessageId,
                    StringComparison.InvariantCultureIgnoreCase) && c.Recipients.SequenceEqual(courier.Recipients));
            // Always reset to the stored message's uid, whatever was matched above.
            courier.OriginalEmailResentMessageId = message.MessageUid;
            // message is already delivered in the original pattern , sending again will be counted as spam

            var samedayMatchQuery =
                Query<TorroZoMailMessageCourier>.Term(field:
                        Infer.Field<TorroZoMailMessageCourier>(c => c.OriginalEmailResentMessageId),
                    value: courier.OriginalEmailResentMessageId)
                && Query<TorroZoMailMessageCourier>.DateRange(dr =>
                    dr.Field(field: Infer
                            .Field<IPlatformIndexModel>(c => c.UpdatedDateUtc))
                        .GreaterThanOrEquals(
                            DateTime.UtcNow.DateTimeToTorroZoTimestamp(daysToAdd: -0)));


            var previouslySentMails =
                await PlatformIndex.IndexQueryAsync<TorroZoMailMessageCourier>(
                    indexName: "oemails_out",
                    query: q => samedayMatchQuery);
            if (previouslySentCourier is not null)
            {
                var previousMessage = await previouslySentCourier.GetOriginalMessageObjectAsync();
                // Only identical content is suppressed. A resend with changed content to the same
                // recipients still goes out.
                if (previousMessage.ContentHashKey.Equals(message?.ContentHashKey,
                        StringComparison.InvariantCultureIgnoreCase))
                {
                    // original sent mail record exists 
                    return null;
                }
            }

            var mimeMessage = await new MimeMessage().FromBytesAsync(payload: message.Payload)
                                  .ConfigureAwait(continueOnCapturedContext: false) ??
                              throw new TorroZoException(message:
                                  $"[E100002] UNABLE TO CONVERT PAYLOAD INTO MAILMESSAGE, messageId is {message?.Id}");
            // The Sender header takes priority over the first From mailbox.
            var sender = mimeMessage.Sender ?? mimeMessage.From.Mailboxes.FirstOrDefault();
            var subject = mimeMessage.Subject;
            // Delivery goes to the MX record's matched recipients, not to the original To list.
            var recipients = courier.MxDeliveryRecord?.MatchedRecipients?.Select(selector: c =>
                MailboxAddress.Parse(c)).Where(c => c != null).ToList();

            #endregion

            #region SMTP Client Setup

            var resultDictionary = new Dictionary<string, string>();
            var exceptions = new List<TorroZoMailMessageException>();

            #region Updating MailDispatchResults

            // MX hosts are tried in order. The first accepted send breaks the loop, and a failure
            // is recorded before the next host is tried.
            foreach (var mailServerName in courier.MxRecipientHostsAvailable!)
            {
                #region Trying Mail Deliver => otherMailserverName

                // A fresh client per host, disposed at the end of each iteration.
                using var mailClient = new SmtpClient();
                try
                {
                    mailClient.LocalDomain = serverFqdn;
                    await mailClient.ConnectAsync(host: mailServerName, port: OeCore.Instance.MxDeliveryPort, options: SecureSocketOptions.Auto)
                        .ConfigureAwait(continueOnCapturedContext: false);

                    // From and To are rebuilt on every attempt, so retries against later hosts
                    // stay consistent.
                    mimeMessage.From.Clear();
                    mimeMessage.From.Add(sender);

                    mimeMessage.To.Clear();
                    mimeMessage.To.AddRange(recipients);


                    // MailKit raises this only after the server accepts the message. Because the
                    // lambda is async void, SendAsync does not wait for its awaited steps.
                    mailClient.MessageSent += async (o, args) => {
                        courier.AddDispatchAttemptResult(dispatchResult: new TorroZoDispatchResult(
                            mailServer: new TorroZoMailServer(serverName: mailServerName,
                                publicIpAddress: currentIp),
                            isMailDispatchedSuccessful: true, exception: null));
                        OeCore.LogInformation(
                            message:
                            $"Breeze. Message {courier.SearchIndexId} {string.Join(',', mimeMessage.From?.Mailboxes)} => {string.Join(',', courier?.MxDeliveryRecord?.MatchedRecipients)} : {args?.Response} ");
                        // Marking as sent needs a positive message id and the courier's opt-in
                        // flag.
                        if (message?.Id > 0 && courier.RequireMarkAsSentIfSuccessful)
                            await MessageManager.MarkMessageAsSentAsync(messageId: message.Id,
                                responseContent: courier.DispatchResults.JsonSerialize());
                        await PlatformIndex.IndexDeleteAsync(metric: courier,
                            indexName: "oemails_out");
                    };
                    // Start the message sending process
                    await mailClient.SendAsync(message: mimeMessage).ConfigureAwait(false);
                    await PlatformIndex.IndexUpdateAsync(modal: courier,
                        indexName: "oemails_out");
                    break;
                }
                catch (Exception ex)
                {
                    // A dispatch result carried by the exception is preferred over a generic
                    // failure entry.
                    if (ex is TorroZoMailMessageException && ((TorroZoMailMessageException)ex).DispatchResult != null)
                        courier.AddDispatchAttemptResult(dispatchResult: ((TorroZoMailMessageException)ex)
                            .DispatchResult);
                    else
                        courier.AddDispatchAttemptResult(dispatchResult: new TorroZoDispatchResult(
                            mailServer: new TorroZoMailServer(serverName: mailServerName,
                                publicIpAddress: currentIp),
                            isMailDispatchedSuccessful: false, exception: ex));
                    OeCore.LogException(ex,
                        message:
                        $"Error sending message: {string.Join(",", mimeMessage.To.Mailboxes.Select(selector: c => c.Address).ToList())} : {mailServerName}");
                }

                #endregion
            }

            #endregion

            #endregion

            return courier;
        }
        catch (Exception ex)
        {
            courier.IsDispatchResultSaved = false;
            OeCore.LogException(ex);
            return courier;
        }
    }
}
