/*
 * Renders stored message templates with DotLiquid values and delivers them as email, printable
 * documents, webhooks or SMS, recording each send as a message entity through MessageCommand.
 * SendMessageFromTemplateAsync resolves the template and branches on its message type into one of
 * three dynamic senders. Each sender resolves recipients and sender, builds or reuses the message
 * record, then calls a transport-level sender. Email goes through a queue-based dispatcher that
 * saves the MIME payload and indexes courier entries into "oemails_out", or through an SMTP relay
 * or SendGrid; webhooks go out over HTTP and SMS through Twilio. A successful transport marks the
 * stored message as sent by id, either directly or by flagging the queued courier. Outside
 * production the email sender replaces the recipients with the monitoring addresses, and the SMS
 * sender keeps only the bcc numbers.
 */
using DotLiquid;
using MimeKit;
using MimeKit.Text;
using Nest;
using Newtonsoft.Json;
using TorroZo.Common;
using TorroZo.Common.Customers;
using TorroZo.Common.Messaging;
using TorroZo.Common.Messaging.MessageTemplateConfigs;
using TorroZo.Common.Users;
using TorroZo.Common.Workflows;
using TorroZo.Core.Customers;
using TorroZo.Core.Users;
using TorroZo.Data.Messaging;
using TorroZo.Restme;
using TorroZo.Restme.GoogleUtils;
using TorroZo.Restme.Utils;
using PhoneNumbers;
using SendGrid;
using SendGrid.Helpers.Mail;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Twilio;
using Twilio.Rest.Api.V2010.Account;
using Twilio.Types;

namespace TorroZo.Core.Messaging;

/// <summary>
/// Static class with no fields; each call reads configuration from OeCore when it runs, and the
/// only state that outlives a call is what it writes onto the template and message objects it is
/// given.
/// </summary>
public static class MessageManager
{
    public static Task<TorroZoMessage> GetMessageAsync(long messageId)
    {
        if (messageId <= 0)
        {
            // Ids of zero or below complete at once with null and never reach MessageCommand.
            return Task.FromResult((TorroZoMessage)null);
        }

        return MessageCommand.GetMessageAsync(messageId);
    }

    /// <summary>
    /// Fixes the item and collection types to TorroZoMessage and TorroZoMessageCollection; every
    /// filter is passed through unchanged, so what a zero or null default means is up to
    /// MessageCommand.
    /// </summary>
    public static Task<TorroZoMessageCollection> GetMessagesAsync(int pageIndex, int pageSize,
        TorroZoMessageType? messageType = null,
        long createdByUserId = default(long), long associatedTemplateId = default(long),
        EntityStatus? entityStatus = null,
        long associatedJobId = 0)
        => MessageCommand.GetMessagesAsync<TorroZoMessage, TorroZoMessageCollection>(pageIndex, pageSize, messageType,
            createdByUserId, associatedTemplateId, entityStatus, associatedJobId);

    /// <summary>
    /// Lets callers ask for a derived message type and its matching collection; the constraints
    /// keep TC a collection of T.
    /// </summary>
    public static Task<TC> GetMessagesAsync<T, TC>(int pageIndex, int pageSize,
        TorroZoMessageType? messageType = null,
        long createdByUserId = default(long), long associatedTemplateId = default(long),
        EntityStatus? entityStatus = null,
        long associatedJobId = 0)
        where T : TorroZoMessage
        where TC : BaseEntityCollection<T>
        => MessageCommand.GetMessagesAsync<T, TC>(pageIndex, pageSize, messageType,
            createdByUserId, associatedTemplateId, entityStatus, associatedJobId);

    /// <summary>
    /// Entry point for template-driven sends: picks the template, turns the variables into a Liquid
    /// Hash and hands both to the sender for the template's type, passing along the message record
    /// to reuse and the save flag.
    /// </summary>
    public static async Task<TorroZoMessageCollection> SendMessageFromTemplateAsync(
        Dictionary<string, TorroZoMessageVariable> paramObjects,
        long operatingAccountId, long siteId = 0, long salesChannelId = 0,
        string systemDefinedActionId = null, long associatedJobId = 0, long workflowDefinitionTaskId = 0,
        long operatingUserId = 0,
        long associatedTemplateId = 0, TorroZoMessageTemplate associatedTemplate = null,
        TorroZoMessage message = null,
        bool saveMessage = true)
    {
        // Order of choice: an explicit template object wins, then a positive template id, then a
        // lookup by account, site, sales channel, system action and workflow task. For example, id
        // 12 with a null template loads template 12 and ignores the scope arguments.
        var msgTemplate = associatedTemplate ??
                          (associatedTemplateId > 0
                              ? await MessageTemplateManager.GetTemplateByIdAsync(associatedTemplateId)
                              : await MessageTemplateManager.GetTemplateAsync(operatingAccountId, siteId,
                                  salesChannelId,
                                  systemDefinedActionId, workflowDefinitionTaskId));
        // Liquid rendering needs a Hash, so the variable dictionary is flattened first; a null
        // conversion falls back to an empty Hash, and templates then render with every variable
        // blank.
        var hashedObjects =
            Hash.FromDictionary(paramObjects.GetDictionaryObject()) ?? new Hash();
        // A missing template, or one without a positive id, yields null rather than an empty
        // collection; so does any message type not listed in the switch.
        if (msgTemplate != null && msgTemplate.Id > 0)
        {
            switch (msgTemplate.MessageType)
            {
                case TorroZoMessageType.Email:
                case TorroZoMessageType.PrintableDocument:
                    return await SendDynamicEmailAsync(msgTemplate, hashedObjects,
                        operatingAccountId, operatingUserId,
                        associatedJobId, message, saveMessage);
                // Webhooks get the raw variable dictionary instead of the Hash, which
                // WebhookSafeguard turns into the request body. A supplied message that is not
                // already a WebhookPayload is replaced by a new payload carrying only its Id (0
                // with no message), so its other fields are dropped.
                case TorroZoMessageType.Webhook:
                    return await SendDynamicWebhookAsync(msgTemplate, paramObjects,
                        operatingAccountId, operatingUserId,
                        associatedJobId, message as WebhookPayload ?? new WebhookPayload { Id = message?.Id ?? 0 },
                        saveMessage);

                case TorroZoMessageType.SMS:
                    return await SendDynamicSmsAsync(msgTemplate, hashedObjects,
                        operatingAccountId, operatingUserId,
                        associatedJobId, message, saveMessage);
            }
        }

        return null;
    }

    #region Email Senders

    /// <summary>
    /// Send dynamic email or printable document, data contains everything what are
    /// needed as replacement value based on the template provided, or along with
    /// what's saved in the database.
    /// </summary>
    /// <param name="msgTemplate"></param>
    /// <param name="operatingAccountId"></param>
    /// <param name="hashedObjects"></param>
    public static async Task<TorroZoMessageCollection> SendDynamicEmailAsync(TorroZoMessageTemplate msgTemplate,
        Hash hashedObjects,
        long operatingAccountId = 0, long operatingUserId = 0, long associatedJobId = 0, TorroZoMessage message = null,
        bool saveMessage = true)
    {
        // Holds only messages that were sent or uploaded, plus document messages; an empty
        // collection means nothing went out.
        var messageResult = new TorroZoMessageCollection();
        // A template with no recipient text is skipped unless it is a printable document, which
        // needs no recipients.
        if (msgTemplate?.RecipientAddressesInString.IsNullOrEmpty() == true && !msgTemplate.IsDocument)
        {
            return messageResult;
        }

        hashedObjects = hashedObjects ?? new Hash();
        // Recipient text may hold Liquid variables. The rendered text is written back onto the
        // template object itself, so a caller that reuses that instance sees the rendered value
        // afterwards.
        msgTemplate.RecipientAddressesInString =
            DotLiquid.Template.Parse(msgTemplate.RecipientAddressesInString).Render(hashedObjects);

        // try and load into email config
        var emailConfig = msgTemplate.TemplateJsonConfig?.JsonDeserialize<EmailMessageConfig>();

        // prepare recipient addresses
        var recipientAddresses = GetEmailAddresses(message?.RecipientAddresses ??
                                                   msgTemplate.RecipientAddresses ??
                                                   new List<string>());

        // When the template's JSON config names customer groups, the primary emails of that
        // account's active customers in those groups replace the recipients. This happens only if
        // at least one such email exists; otherwise the earlier list stands.
        if (emailConfig?.CustomerGroupIds?.Length > 0)
        {
            // get customers in group
            var customersInGroups = await CustomerManager.GetCustomersAsync(new CustomerQuery
            {
                OwnerAccountId = msgTemplate.AccountId,
                Status = EntityStatus.Active,
                CustomerGroupIds = emailConfig.CustomerGroupIds
            });
            var customerEmails = customersInGroups?.Where(item => item.PrimaryEmail.IsNotNullOrEmpty())
                .Select(item => item.PrimaryEmail).ToList();
            if (customerEmails?.Count > 0)
            {
                recipientAddresses = GetEmailAddresses(customerEmails);
            }
        }

        // prepare sender address
        var senderEmailAddress =
            GetEmailAddress(message?.SenderAddress) ??
            GetEmailAddress(DotLiquid.Template.Parse(msgTemplate?.MessageSenderAddress).Render(hashedObjects));
        // Fallback when neither the message nor the rendered template gives a usable sender;
        // documents skip it. SysAdmin uses the operating account's primary admin; Customer uses
        // the operating user, else that admin; Noreply uses the template's sender address
        // unrendered; any other type leaves the sender null.
        if (!(senderEmailAddress?.Email.IsNotNullOrEmpty() == true) && !msgTemplate.IsDocument)
        {
            switch (msgTemplate.MessageSenderType)
            {
                case TorroZoMessageSenderType.SysAdmin:
                    var senderUser = await TorroZoUserManager.GetPrimaryAdminUserAsync(operatingAccountId);
                    senderEmailAddress = GetEmailAddress(senderUser);
                    // GetEmailAddress(user) always joins first and last name with a space, so Name
                    // is rarely empty here; without a user there is no address.
                    if (senderEmailAddress != null && senderEmailAddress.Name.IsNullOrEmpty())
                    {
                        senderEmailAddress.Name =
                            $"{senderUser?.AssociatedContactFirstName} {senderUser?.AssociatedContactLastName}"
                                .Trim();
                    }

                    break;
                case TorroZoMessageSenderType.Customer:
                    var senderCustomer = await TorroZoUserManager.GetUserAsync(operatingUserId) ??
                                         await TorroZoUserManager.GetPrimaryAdminUserAsync(operatingAccountId);
                    senderEmailAddress = GetEmailAddress(senderCustomer);
                    if (senderEmailAddress != null && senderEmailAddress.Name.IsNullOrEmpty())
                    {
                        senderEmailAddress.Name =
                            $"{senderCustomer?.AssociatedContactFirstName} {senderCustomer?.AssociatedContactLastName}"
                                .Trim();
                    }

                    break;
                case TorroZoMessageSenderType.Noreply:
                    senderEmailAddress = GetEmailAddress(msgTemplate.MessageSenderAddress);
                    break;
            }
        }

        if (!(senderEmailAddress?.Name).IsNullOrEmpty() && !msgTemplate.IsDocument)
        {
            senderEmailAddress.Name = msgTemplate.MessageSenderName;
        }

        // Rendered once for the record and for the combined send; the per-recipient branch renders
        // again from the same Hash and gets the same text.
        var parsedSubject =
            DotLiquid.Template.Parse(msgTemplate.MessageTitle).Render(hashedObjects);
        var parsedContent =
            DotLiquid.Template.Parse(msgTemplate.MessageContent).Render(hashedObjects);
        if (message?.Id > 0)
        {
            message.Name = msgTemplate.Name;
            message.CreatedOnUtc = DateTime.UtcNow;
            message.MessageType = msgTemplate.MessageType;
            message.CreatedByUserId = operatingUserId;
            message.AssociatedMessageTemplateId = msgTemplate.Id;
            message.SenderAddress = $"\"{senderEmailAddress?.Name}\" <{senderEmailAddress?.Email}>";
            message.Title = parsedSubject;
            message.Content = parsedContent;
            message.Status = EntityStatus.Active;
            message.AssociatedJobId = associatedJobId;
        }
        else
        {
            message = new()
            {
                Name = msgTemplate.Name,
                CreatedOnUtc = DateTime.UtcNow,
                MessageType = msgTemplate.MessageType,
                CreatedByUserId = operatingUserId,
                AssociatedMessageTemplateId = msgTemplate.Id,
                SenderAddress = $"\"{senderEmailAddress?.Name}\" <{senderEmailAddress?.Email}>",
                Title = parsedSubject,
                Content = parsedContent,
                Status = EntityStatus.Active,
                AssociatedJobId = associatedJobId
            };
        }

        // With no valid recipients nothing is sent or returned, except for documents.
        if (recipientAddresses?.Count > 0 || msgTemplate.IsDocument)
        {
            // Individual mode gives each recipient its own message record and its own upload to
            // the mail storage backend; SendEmailAsync is not called on this path.
            if (msgTemplate.IndividualMessageToRecipient)
            {
                if (recipientAddresses?.Count > 0)
                {
                    foreach (var recipientAddress in recipientAddresses)
                    {
                        // Each recipient after the first gets a new message of its own.
                        if (!ReferenceEquals(recipientAddress, recipientAddresses[0]))
                        {
                            // The JSON round trip copies the previous recipient's message as a
                            // plain TorroZoMessage. Resetting the id makes the save below create a
                            // new record instead of skipping it.
                            message = message.JsonSerialize().JsonDeserialize<TorroZoMessage>();
                            message.Id = 0;
                        }

                        message.Title = DotLiquid.Template.Parse(msgTemplate.MessageTitle).Render(hashedObjects);
                        message.Content = DotLiquid.Template.Parse(msgTemplate.MessageContent).Render(hashedObjects);
                        message.RecipientAddressesInString =
                            $"\"{recipientAddress?.Name}\" <{recipientAddress?.Email}>";
                        message.SenderAddress = $"\"{senderEmailAddress?.Name}\" <{senderEmailAddress?.Email}>";
                        // Each new message is saved; an existing one (Id > 0) keeps its id.
                        if (saveMessage && message.Id <= 0)
                        {
                            // CreateNewMessageAsync returns null unless the message has a template
                            // or job id and recipient text. The returned record replaces the local
                            // one only when it has a positive id; otherwise the unsaved copy
                            // carries on.
                            var result = await CreateNewMessageAsync(message);
                            if (result != null && result.Id > 0)
                            {
                                message = result;
                            }
                        }

                        // The upload needs both addresses, and the message is added once the
                        // upload call returns, whatever it yields. A document that lacks an
                        // address is added without any upload.
                        if (recipientAddress?.Email.IsNotNullOrEmpty() == true && senderEmailAddress?.Email.IsNotNullOrEmpty() == true)
                        {
                            await UploadMessageToStorageBackendAsync(message, true, TorroZoMessageBackendStorageType.SearchEngine);
                            messageResult.Add(message);
                        }
                        else if (msgTemplate.IsDocument)
                        {
                            messageResult.Add(message);
                        }
                    }
                }
                else if (msgTemplate.IsDocument)
                {
                    messageResult.Add(message);
                }
            }
            else
            {
                message.RecipientAddressesInString ??= string.Join(";", recipientAddresses.Select(a => a.Email));
                if (saveMessage && message.Id <= 0)
                {
                    var result = await CreateNewMessageAsync(message);
                    if (result != null && result.Id > 0)
                    {
                        message = result;
                    }
                }

                if (recipientAddresses?.Count > 0 && senderEmailAddress?.Email.IsNotNullOrEmpty() == true)
                {
                    // Passing the message id lets SendEmailAsync, or the courier job it queues,
                    // mark this record as sent. The message is returned only when SendEmailAsync
                    // reports success.
                    if (await SendEmailAsync(from: senderEmailAddress,
                            toEmails: recipientAddresses,
                            ccEmails: null, bccEmails: null, subject: parsedSubject, content: parsedContent,
                            updateMessageIdOnCompletion: message?.Id ?? 0))
                    {
                        messageResult.Add(message);
                    }
                }
                else if (msgTemplate.IsDocument)
                {
                    messageResult.Add(message);
                }
            }
        }

        return messageResult;
    }

    /// <summary>
    /// Serializes a stored message to MIME, saves the bytes as its payload and indexes the
    /// generated courier entries into "oemails_out". The first courier indexed is queued as a
    /// GeneralMessageCourierJob and returned. The result is null when the message is null, its
    /// sender does not parse, or no courier gets indexed.
    /// </summary>
    private static async Task<TorroZoMailMessageCourier> UploadMessageToStorageBackendAsync(TorroZoMessage message,
        bool markAsSentIfSuccessful = true,
        TorroZoMessageBackendStorageType storageType = TorroZoMessageBackendStorageType.SearchEngine)
    {
        if (message != null)
        {
            var toAddressList = new InternetAddressList();
            var ccAddressList = new InternetAddressList();
            var bccAddressList = new InternetAddressList();
            // The sender must parse as a MimeKit address; otherwise nothing is saved or indexed.
            if (InternetAddress.TryParse(message.SenderAddress, out var senderAddress))
            {
                // Each address is checked with System.Net.Mail before MailboxAddress.Parse, so
                // malformed entries are dropped instead of throwing; cc and bcc follow the same
                // rule.
                message.RecipientAddresses?.ForEach(addr =>
                {
                    if (System.Net.Mail.MailAddress.TryCreate(addr, out _))
                    {
                        toAddressList.Add(MailboxAddress.Parse(addr));
                    }
                });
                message.CcAddresses?.ForEach(addr =>
                {
                    if (System.Net.Mail.MailAddress.TryCreate(addr, out _))
                    {
                        ccAddressList.Add(MailboxAddress.Parse(addr));
                    }
                });
                message.BccAddresses?.ForEach(addr =>
                {
                    if (System.Net.Mail.MailAddress.TryCreate(addr, out _))
                    {
                        bccAddressList.Add(MailboxAddress.Parse(addr));
                    }
                });
                var mimeMessage = new MimeMessage
                {
                    From = { senderAddress },
                    Sender = MailboxAddress.Parse(message.SenderAddress),
                    Subject = message.Title,
                };
                // The content always becomes the HTML part; non-HTML content is also added as the
                // text part, so the same string appears in both.
                var builder = new BodyBuilder
                {
                    HtmlBody = message.Content
                };
                if (!message.IsHtmlContent)
                {
                    builder.TextBody = message.Content;
                }

                mimeMessage.Body = builder.ToMessageBody();
                mimeMessage.To.AddRange(toAddressList);
                if (ccAddressList.Count > 0)
                {
                    mimeMessage.Cc.AddRange(ccAddressList);
                }

                if (bccAddressList.Count > 0)
                {
                    mimeMessage.Bcc.AddRange(bccAddressList);
                }

                using (var ms = new MemoryStream())
                {
                    await mimeMessage.WriteToAsync(ms);
                    ms.Position = 0;
                    // The payload is keyed by the message id and the MIME message's Message-Id;
                    // the same bytes then feed the courier generator.
                    await MessageCommand.SavePayloadAsync(message.Id, ms.ToArray(), mimeMessage.MessageId);
                    var couriers = await mimeMessage.GenerateCouriersAsync(ms.ToArray(), message.SenderAddress,
                        message.RecipientAddresses, storageType);
                    foreach (var msgCourier in couriers)
                    {
                        // add entry index into search engine
                        try
                        {
                            // Each index call gets its own token, cancelled after the configured
                            // default number of milliseconds.
                            using var indexCts = new CancellationTokenSource();
                            indexCts.CancelAfter(OeCore.Instance.DefaultCancellationTokenTimeoutMilliseconds);
                            msgCourier.TorroZoMessageId = message.Id;
                            msgCourier.RequireMarkAsSentIfSuccessful = markAsSentIfSuccessful;
                            // The document id is the courier's SearchIndexId, so indexing the same
                            // courier again replaces its entry in the index.
                            var response = await OeCore.Instance?.Elastic?.IndexAsync(msgCourier,
                                descriptor => descriptor
                                    .Index("oemails_out")
                                    .Id((Id)msgCourier.SearchIndexId), indexCts.Token);
                            // Success returns at once, so couriers after the first stored one are
                            // neither indexed nor queued. RequireMarkAsSentIfSuccessful, set
                            // above, tells the queued job whether to mark the message sent.
                            if (response.IsValid)
                            {
                                OeCore.LogInformation(
                                    $"Message {mimeMessage.MessageId} {mimeMessage.ResentMessageId} now stored into mail storage [oemails_out] : \n " +
                                    $"Message Id: {mimeMessage.MessageId}; Resent Message Id: {mimeMessage.ResentMessageId}\n" +
                                    $"Result: {response.IsValid} - {response.Result}",
                                    response.OriginalException);
                                msgCourier.OriginalMessage = null; // remove original message before queueing
                                OeCore.Instance.QueueJob(JobQueueType.GeneralMessageCourierJob, msgCourier);
                                return msgCourier;
                            }

                            // A rejected index call is logged and the loop moves to the next
                            // courier; the catch below swallows exceptions so the loop also
                            // continues after a throw.
                            OeCore.LogWarning($"Storing email to mail storage backend failed: \n " +
                                              $"Message Id: {mimeMessage.MessageId}; Resent Message Id: {mimeMessage.ResentMessageId}\n" +
                                              $"Result: {response.IsValid} - {response.Result}\n" +
                                              $"Info: {response.DebugInformation}\n" +
                                              $"Exception: {response.OriginalException?.Message}\n" +
                                              $"StackTrace: {response.OriginalException?.StackTrace}",
                                response.OriginalException);
                            OeCore.LogWarning("Recreate the msg with new file name to keep it in the loop...");
                        }
                        catch
                        {
                            // do nothing to make sure it gets remained in the list
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Send dynamic webhook, data contains everything what are
    /// needed as replacement value based on the template provided, or along with
    /// what's saved in the database.
    /// </summary>
    /// <param name="msgTemplate"></param>
    /// <param name="operatingAccountId"></param>
    /// <param name="paramObjects"></param>
    public static async Task<TorroZoMessageCollection> SendDynamicWebhookAsync(TorroZoMessageTemplate msgTemplate,
        Dictionary<string, TorroZoMessageVariable> paramObjects,
        long operatingAccountId = 0, long operatingUserId = 0, long associatedJobId = 0,
        WebhookPayload payload = null,
        bool savePayload = true)
    {
        // As with email, the result holds only messages whose delivery went through.
        var messageResult = new TorroZoMessageCollection();
        TorroZoMessage oeMessage = null;
        if (msgTemplate?.RecipientAddressesInString.IsNullOrEmpty() == true && !msgTemplate.IsDocument)
        {
            return messageResult;
        }

        paramObjects = paramObjects ?? new Dictionary<string, TorroZoMessageVariable>();
        // The recipient text is used as-is as an absolute URI, with no Liquid rendering. A
        // relative or malformed value makes the Uri constructor throw out of this method.
        var recipientAddresses = new Uri(msgTemplate.RecipientAddressesInString);
        // WebhookSafeguard builds the request body from the template and variables; the same
        // object is sent and, serialized to JSON, stored as the record's content.
        var parsedData = await Messaging.TemplateHelpers.WebhookSafeguard.GetWebhookDataAsync(msgTemplate, paramObjects);
        if (savePayload)
        {
            // A supplied payload with a positive id is updated in memory only; its id is the one
            // marked as sent after delivery.
            if (payload?.Id > 0)
            {
                payload.Name = msgTemplate.Name;
                payload.CreatedOnUtc = DateTime.UtcNow;
                payload.MessageType = msgTemplate.MessageType;
                payload.CreatedByUserId = operatingUserId;
                payload.AssociatedMessageTemplateId = msgTemplate.Id;
                payload.RecipientAddressesInString = msgTemplate.RecipientAddressesInString;
                payload.SenderAddress = "Webhook";
                payload.Title = msgTemplate.MessageTitle;
                payload.Content = parsedData?.JsonSerialize();
                payload.Status = EntityStatus.Active;
                payload.AssociatedJobId = associatedJobId;
            }
            else
            {
                // Otherwise a new record is created with the unrendered title and the JSON body.
                // The payload used afterwards is the created record when it is a WebhookPayload,
                // else a new payload carrying its id. When creation returns null that id is 0, and
                // nothing gets marked as sent.
                oeMessage = new TorroZoMessage
                {
                    Name = msgTemplate.Name,
                    CreatedOnUtc = DateTime.UtcNow,
                    MessageType = msgTemplate.MessageType,
                    CreatedByUserId = operatingUserId,
                    AssociatedMessageTemplateId = msgTemplate.Id,
                    RecipientAddressesInString = msgTemplate.RecipientAddressesInString,
                    SenderAddress = "Webhook",
                    Title = msgTemplate.MessageTitle,
                    Content = parsedData?.JsonSerialize(),
                    Status = EntityStatus.Active,
                    AssociatedJobId = associatedJobId
                };
                var createdMessage = await CreateNewMessageAsync(oeMessage);
                payload = createdMessage as WebhookPayload ?? new WebhookPayload
                {
                    Id = createdMessage?.Id ?? 0
                };
            }
        }

        if (msgTemplate.RecipientAddressesInString.IsNotNullOrEmpty())
        {
            // The HTTP method also comes from the template via WebhookSafeguard; on success
            // SendWebhookAsync marks the payload id as sent.
            if (await SendWebhookAsync(
                    endpoint: recipientAddresses,
                    httpMethod: Messaging.TemplateHelpers.WebhookSafeguard.GetWebhookHttpMethod(msgTemplate),
                    objectData: parsedData,
                    updateMessageIdOnCompletion: payload?.Id ?? 0))
            {
                messageResult.Add(oeMessage);
            }
        }

        return messageResult;
    }

    /// <summary>
    /// Sending dynamic SMS to recipient
    /// </summary>
    /// <param name="msgTemplate"></param>
    /// <param name="hashedObjects"></param>
    public static async Task<TorroZoMessageCollection> SendDynamicSmsAsync(TorroZoMessageTemplate msgTemplate,
        Hash hashedObjects,
        long operatingAccountId = 0, long operatingUserId = 0, long associatedJobId = 0,
        TorroZoMessage message = null,
        bool saveMessage = true)
    {
        // Follows the email path but sends one SMS per recipient through SendSmsAsync.
        var messageResult = new TorroZoMessageCollection();
        TorroZoMessage oeMessage = null;
        if (msgTemplate?.RecipientAddressesInString.IsNullOrEmpty() == true && !msgTemplate.IsDocument)
        {
            return messageResult;
        }

        hashedObjects = hashedObjects ?? new Hash();
        // As in the email path, the rendered recipient text overwrites the template's own
        // property.
        msgTemplate.RecipientAddressesInString =
            DotLiquid.Template.Parse(msgTemplate.RecipientAddressesInString).Render(hashedObjects);

        // prepare recipient addresses
        var recipientAddresses = GetPhoneNumbers(message?.RecipientAddresses ??
                                                 msgTemplate.RecipientAddresses ??
                                                 new List<string>());
        // prepare sender address
        var senderPhoneNumber = GetPhoneNumber(message?.SenderAddress) ??
                                GetPhoneNumber(DotLiquid.Template.Parse(msgTemplate?.MessageSenderAddress)
                                    .Render(hashedObjects));
        // A missing or invalid sender falls back to the configured default Twilio number, which is
        // used exactly as configured.
        if (!senderPhoneNumber.IsNotNullOrEmpty())
        {
            senderPhoneNumber = OeCore.InstanceDefault?.TwilioDefaultSmsNumber;
        }

        // GetPhoneNumbers has already dropped numbers it could not parse, so an empty list sends
        // nothing and returns an empty collection.
        if (recipientAddresses?.Count > 0)
        {
            foreach (var recipientAddress in recipientAddresses)
            {
                // Rendered inside the loop from the same Hash, so every recipient gets identical
                // text; only the number differs between sends.
                var parsedSubject =
                    DotLiquid.Template.Parse(msgTemplate.MessageTitle).Render(hashedObjects);
                var parsedContent =
                    DotLiquid.Template.Parse(msgTemplate.MessageContent).Render(hashedObjects);
                if (saveMessage)
                {
                    // A supplied message with a positive id is overwritten for each recipient in
                    // turn, so after the loop it holds the last recipient's values; it is not
                    // saved here.
                    if (message?.Id > 0)
                    {
                        message.Name = msgTemplate.Name;
                        message.CreatedOnUtc = DateTime.UtcNow;
                        message.MessageType = msgTemplate.MessageType;
                        message.CreatedByUserId = operatingUserId;
                        message.AssociatedMessageTemplateId = msgTemplate.Id;
                        message.RecipientAddressesInString = recipientAddress;
                        message.SenderAddress = senderPhoneNumber;
                        message.Title = parsedSubject;
                        message.Content = parsedContent;
                        message.Status = EntityStatus.Active;
                        message.AssociatedJobId = associatedJobId;
                    }
                    else
                    {
                        oeMessage = new TorroZoMessage
                        {
                            Name = msgTemplate.Name,
                            CreatedOnUtc = DateTime.UtcNow,
                            MessageType = msgTemplate.MessageType,
                            CreatedByUserId = operatingUserId,
                            AssociatedMessageTemplateId = msgTemplate.Id,
                            RecipientAddressesInString = recipientAddress,
                            SenderAddress = senderPhoneNumber,
                            Title = parsedSubject,
                            Content = parsedContent,
                            Status = EntityStatus.Active,
                            AssociatedJobId = associatedJobId
                        };
                        // Each recipient gets a record of its own; message stays the one supplied.
                        await CreateNewMessageAsync(oeMessage);
                    }
                }

                // At this point every recipient and a parsed sender are in "+<country
                // code><national number>" form; only the configured default sender skips that
                // normalization.
                if (recipientAddress.IsNotNullOrEmpty() && senderPhoneNumber.IsNotNullOrEmpty())
                {
                    // Cc is null and the monitoring numbers go as bcc, so outside production only
                    // those monitoring numbers receive the text.
                    if (await SendSmsAsync(senderPhoneNumber, recipientAddress,
                    null, TorroZoMonitoringSmsNumbers, parsedSubject, parsedContent, updateMessageIdOnCompletion: (oeMessage ?? message)?.Id ?? 0))
                    {
                        messageResult.Add(oeMessage);
                    }
                }
            }
        }

        return messageResult;
    }

    /// <summary>
    /// Initializes the Twilio client on each call from the default instance's account settings and
    /// sends the content to every collected number; the subject is not part of the SMS.
    /// </summary>
    public static async Task<bool> SendSmsAsync(string from, string toRecipient, string ccNumbers,
        List<string> bccNumbers, string subject, string content, long updateMessageIdOnCompletion = default)
    {
        try
        {
            TwilioClient.Init(OeCore.InstanceDefault.TwilioAccountSid, OeCore.InstanceDefault.TwilioAuthToken);
            TwilioClient.SetRestClient(OeCore.InstanceDefault.NewTwilioRestClient());
            var recipients = new List<string>();
            // To and cc numbers are used only in production, while bcc numbers are always added,
            // so non-production runs text only the bcc list.
            if (toRecipient.IsNotNullOrEmpty() && OeCore.InstanceDefault.IsInProduction)
            {
                recipients.Add(toRecipient);
            }

            if (ccNumbers.IsNotNullOrEmpty() && OeCore.InstanceDefault.IsInProduction)
            {
                // Cc is one comma-separated string; empty pieces are removed and each number is
                // normalized, with invalid ones dropped. Bcc numbers are used without
                // normalization.
                var cc = GetPhoneNumbers(ccNumbers?.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                    .ToList());
                if (cc?.Count > 0)
                {
                    recipients.AddRange(cc);
                }
            }

            if (bccNumbers?.Count > 0)
            {
                recipients.AddRange(bccNumbers);
            }

            // A failure for one number is logged and the rest still get the text; the message is
            // not marked as sent when every send failed.
            var failures = 0;
            recipients.ForEach(recipient =>
            {
                try
                {
                    MessageResource.Create(
                        to: new Twilio.Types.PhoneNumber(recipient),
                        from: new Twilio.Types.PhoneNumber(from),
                        body: content);
                }
                catch (Exception exc)
                {
                    failures++;
                    OeCore.LogError(exc.Message, exc);
                }
            });
            // Only a total failure returns false early; if one of three sends fails, the message
            // is still marked sent. With no recipients, failures stays 0 and the result comes from
            // MarkMessageAsSentAsync.
            if (failures > 0 && failures == recipients.Count) return false;

            // The result is the marking outcome, so a successful send with message id 0 still
            // returns false, because MarkMessageAsSentAsync rejects non-positive ids.
            return await MarkMessageAsSentAsync(updateMessageIdOnCompletion);
        }
        catch (Exception exc)
        {
            OeCore.LogError(exc.Message, exc);
            return false;
        }
    }

    #endregion Email Senders

    /// <summary>
    /// Saves only messages tied to a template or a job that also carry recipient text; anything
    /// else, null included, completes with null without touching MessageCommand.
    /// </summary>
    public static Task<TorroZoMessage> CreateNewMessageAsync(TorroZoMessage message)
    {
        if (message?.AssociatedMessageTemplateId > 0 ||
            message?.AssociatedJobId > 0)
        {
            if (message.RecipientAddressesInString.IsNotNullOrEmpty())
            {
                return MessageCommand.CreateNewMessageAsync(message);
            }
        }

        return Task.FromResult((TorroZoMessage)null);
    }

    /// <summary>
    /// Delivers one email over up to four passes across the enabled transports, in fixed order:
    /// internal queue dispatcher, SMTP relay, then SendGrid. It returns true from the first
    /// transport that succeeds; with the defaults only the internal dispatcher is tried. An
    /// exception that escapes a transport ends the whole call with false and skips the later
    /// transports and passes.
    /// </summary>
    public static async Task<bool> SendEmailAsync(EmailAddress from, List<EmailAddress> toEmails,
        List<EmailAddress> ccEmails, List<EmailAddress> bccEmails,
        string subject, string content, long updateMessageIdOnCompletion = default(long), bool useInternalMailDispatcher = true,
        bool useSmtpRelay = false, bool useSendgrid = false,
        TorroZoMessagePurpose messagePurpose = TorroZoMessagePurpose.Unknown)
    {
        try
        {
            var msg = new SendGridMessage()
            {
                From = from,
                Subject = subject,
                HtmlContent = content
            };

            msg.Subject = subject;
            // Outside production the real to, cc and bcc lists are ignored, and the monitoring
            // addresses become the only To recipients.
            if (OeCore.Instance.IsInProduction)
            {
                if (toEmails?.Count > 0)
                {
                    msg.AddTos(toEmails);
                }
                if (ccEmails?.Count > 0)
                {
                    msg.AddCcs(ccEmails);
                }
                if (bccEmails?.Count > 0)
                {
                    msg.AddBccs(bccEmails);
                }
            }
            else
            {
                msg.AddTos(TorroZoMonitoringEmail);
            }

            // The counter is raised at the start of each pass, so passes run with attempt values 1
            // to 4; after the fourth, 4 <= 3 ends the loop.
            int attempt = 0;
            while (attempt <= 3)
            {
                attempt++;
                // send by internet address
                if (useInternalMailDispatcher)
                {
                    try
                    {
                        // compose the message
                        var mimeMessage = new MimeMessage
                        {
                            Sender = msg.From.ToMailboxAddress(),
                            From = { msg.From.ToMailboxAddress() },
                            Subject = subject,
                            Body = new TextPart(TextFormat.Html)
                            {
                                Text = content
                            }
                        };
                        // This MIME message has no To header; its recipients travel separately to
                        // the courier generator below.
                        var ms = new MemoryStream();
                        await mimeMessage.WriteToAsync(ms);
                        ms.Position = 0;
                        // The payload is saved under the message id before any courier exists.
                        await MessageCommand.SavePayloadAsync(updateMessageIdOnCompletion, ms.ToArray(), mimeMessage.MessageId);
                        // generate mail couriers to upload all mail to index for validation and future references,
                        // for the recipients set on msg above
                        var recipients = new List<string>();
                        // Only the first personalization is read, which is where AddTos, AddCcs
                        // and AddBccs placed the addresses above.
                        msg.Personalizations?[0].Tos?.ForEach(item =>
                        {
                            recipients.Add(item.Email);
                        });

                        msg.Personalizations?[0].Ccs?.ForEach(item =>
                        {
                            recipients.Add(item.Email);
                        });

                        msg.Personalizations?[0].Bccs?.ForEach(item =>
                        {
                            recipients.Add(item.Email);
                        });
                        var couriers = await mimeMessage.GenerateCouriersAsync(ms.ToArray(), msg.From.Email,
                            recipients, TorroZoMessageBackendStorageType.SearchEngine, messagePurpose);
                        var queued = false;
                        // Unlike UploadMessageToStorageBackendAsync, every courier is tried here
                        // and every one that is indexed gets queued.
                        foreach (var msgCourier in couriers)
                        {
                            // add entry index into search engine
                            try
                            {
                                // A courier is linked only to a positive message id, so couriers
                                // for unstored mail never ask the job to mark anything sent.
                                if (updateMessageIdOnCompletion > 0)
                                {
                                    msgCourier.TorroZoMessageId = updateMessageIdOnCompletion;
                                    msgCourier.RequireMarkAsSentIfSuccessful = true;
                                }

                                using var indexCts = new CancellationTokenSource();
                                indexCts.CancelAfter(OeCore.Instance.DefaultCancellationTokenTimeoutMilliseconds);
                                var response = await OeCore.Instance?.Elastic?.IndexAsync(msgCourier,
                                    descriptor => descriptor
                                        .Index("oemails_out")
                                        .Id((Id)msgCourier.SearchIndexId), indexCts.Token);
                                if (response.IsValid)
                                {
                                    OeCore.LogInformation(
                                        $"Message {mimeMessage.MessageId} {mimeMessage.ResentMessageId} now stored into mail storage [oemails_out] : \n " +
                                        $"Message Id: {mimeMessage.MessageId}; Resent Message Id: {mimeMessage.ResentMessageId}\n" +
                                        $"Result: {response.IsValid} - {response.Result}",
                                        response.OriginalException);
                                    msgCourier.OriginalMessage = null; // remove original message before queueing
                                    OeCore.Instance.QueueJob(JobQueueType.GeneralMessageCourierJob, msgCourier);
                                    queued = true;
                                }
                                else
                                {
                                    OeCore.LogWarning($"Storing email to mail storage backend failed: \n " +
                                                      $"Message Id: {mimeMessage.MessageId}; Resent Message Id: {mimeMessage.ResentMessageId}\n" +
                                                      $"Result: {response.IsValid} - {response.Result}\n" +
                                                      $"Info: {response.DebugInformation}\n" +
                                                      $"Exception: {response.OriginalException?.Message}\n" +
                                                      $"StackTrace: {response.OriginalException?.StackTrace}",
                                        response.OriginalException);
                                    OeCore.LogWarning("Recreate the msg with new file name to keep it in the loop...");
                                    continue;
                                }
                            }
                            catch
                            {
                                // do nothing to make sure it gets remained in the list
                            }
                        }

                        // Returns true once a courier is indexed and queued, else the other
                        // transports and the next attempt follow; the mark-as-sent step is handed
                        // to the queued courier job through RequireMarkAsSentIfSuccessful.
                        if (queued) return true;
                    }
                    finally
                    {
                        // Runs after every internal pass, the successful return included, so each
                        // pass blocks its thread for three seconds.
                        Thread.Sleep(3000);
                    }
                }

                if (useSmtpRelay)
                {
                    try
                    {
                        // Connects with STARTTLS to the configured transactional host and port,
                        // with certificate revocation checks turned off for this client.
                        using var smtpClient = new MailKit.Net.Smtp.SmtpClient();
                        smtpClient.CheckCertificateRevocation = false;
                        // The sent event marks the record as sent. Returning true does not wait
                        // for that marking, and its outcome does not change the result.
                        smtpClient.MessageSent += async (sender, args) =>
                        {
                            if (updateMessageIdOnCompletion > 0)
                            {
                                await MarkMessageAsSentAsync(updateMessageIdOnCompletion);
                            }
                        };
                        await smtpClient.ConnectAsync(OeCore.InstanceDefault.PlatformTransactionalEmailSmtpHost,
                            OeCore.InstanceDefault.PlatformTransactionalEmailSmtpHostPort,
                            MailKit.Security.SecureSocketOptions.StartTls);
                        // Authentication is attempted only when the transactional SMTP user is set.
                        if (OeCore.InstanceDefault.PlatformTransactionalEmailSmtpUser.IsNotNullOrEmpty())
                        {
                            await smtpClient.AuthenticateAsync(
                                OeCore.InstanceDefault.PlatformTransactionalEmailSmtpUser,
                                OeCore.InstanceDefault.PlatformTransactionalEmailSmtpPassword);
                        }

                        // compose the message
                        var smtpMessage = new MimeMessage
                        {
                            Sender = msg.From.ToMailboxAddress(),
                            From = { msg.From.ToMailboxAddress() },
                            Subject = subject,
                            Body = new TextPart(TextFormat.Html)
                            {
                                Text = content
                            }
                        };
                        // Recipients come from the same first personalization, so outside
                        // production the relay also sends only to the monitoring addresses.
                        msg.Personalizations?[0].Tos?.ForEach(item =>
                        {
                            smtpMessage.To.Add(item.ToMailboxAddress());
                        });

                        msg.Personalizations?[0].Ccs?.ForEach(item => { smtpMessage.Cc.Add(item.ToMailboxAddress()); });
                        msg.Personalizations?[0].Bccs?.ForEach(item => { smtpMessage.Bcc.Add(item.ToMailboxAddress()); });
                        await smtpClient.SendAsync(smtpMessage);
                        await smtpClient.DisconnectAsync(true);
                        // Success returns straight after disconnecting; the finally block still
                        // sleeps three seconds first.
                        return true;
                    }
                    finally
                    {
                        Thread.Sleep(3000);
                    }
                }

                if (useSendgrid)
                {
                    // Only a 200 or 202 response counts as delivered; any other status sleeps
                    // three seconds and leaves the retry to the next pass.
                    var mailResponse = await new SendGridClient(OeCore.InstanceDefault.SendGridApiSecret, OeCore.InstanceDefault.SendGridApiHost).
                        SendEmailAsync(msg);
                    if (mailResponse?.StatusCode == HttpStatusCode.Accepted ||
                        mailResponse?.StatusCode == HttpStatusCode.OK)
                    {
                        // Without a message id, delivery alone counts as success; with one, the
                        // result also depends on marking the message sent.
                        return updateMessageIdOnCompletion <= 0 ||
                               await MarkMessageAsSentAsync(updateMessageIdOnCompletion);
                    }
                    Thread.Sleep(3000);
                }
            }

            return false;
        }
        catch (Exception exc)
        {
            OeCore.LogError(exc.Message, exc);
            return false;
        }
    }

    private static MailboxAddress ToMailboxAddress(this EmailAddress sendGridEmailAddress)
    {
        if (sendGridEmailAddress != null && sendGridEmailAddress.Email.IsNotNullOrEmpty())
        {
            return new MailboxAddress(
                sendGridEmailAddress.Name.IsNotNullOrEmpty()
                    ? sendGridEmailAddress.Name
                    : sendGridEmailAddress.Email.Split('@')[0],
                sendGridEmailAddress.Email);
        }

        return null;
    }

    /// <summary>
    /// Sends to the monitoring addresses from the fixed notification sender. The internal
    /// dispatcher stays on by default, so the SMTP relay is used on a pass only when no courier
    /// gets queued.
    /// </summary>
    public static Task<bool> SendSysAdminInternalMessageAsync(string subject, string content) =>
        SendEmailAsync(SysAdminNotificationEmail, TorroZoMonitoringEmail, null, null, subject, content,
            useSmtpRelay: true);

    /// <summary>
    /// Non-positive ids complete with false, and the senders pass that back as their own result.
    /// </summary>
    public static Task<bool> MarkMessageAsSentAsync(long messageId, string responseContent = null)
    {
        if (messageId <= 0)
        {
            return Task.FromResult(false);
        }

        return MessageCommand.MarkMessageAsSentAsync(messageId, responseContent);
    }

    /// <summary>
    /// Single-recipient form; the transport flags keep their defaults, so only the internal
    /// dispatcher runs.
    /// </summary>
    public static Task<bool> SendEmailAsync(
        EmailAddress fromEmail, EmailAddress toEmail, List<EmailAddress> ccEmails, List<EmailAddress> bccEmails,
        string subject, string content, long updateMessageIdOnCompletion = default(long)) =>
        SendEmailAsync(fromEmail, new List<EmailAddress>() { toEmail }, ccEmails, bccEmails, subject, content,
            updateMessageIdOnCompletion);

    /// <summary>
    /// Sends the object as the request body up to four times with no delay between tries. Only 200
    /// or 202 counts as success, so e.g. 201 or 204 is retried and ends in false. On success the
    /// response body is stored with the sent mark.
    /// </summary>
    public static async Task<bool> SendWebhookAsync(Uri endpoint, HttpMethod httpMethod, object objectData, long updateMessageIdOnCompletion = default)
    {
        try
        {
            // The client runs in synchronous execution mode and logs through OeCore's logger.
            var restme = new Rest(endpoint, null, new RestConfig() { OperationMode = RestMode.SynchronousExecution },
                OeCore.Logger);
            int attempt = 0;
            while (attempt <= 3)
            {
                attempt++;
                var response = await restme.HttpRequestFullAsync<string>(httpMethod, null, objectData);
                if (response?.StatusCode == HttpStatusCode.Accepted ||
                    response?.StatusCode == HttpStatusCode.OK)
                {
                    return updateMessageIdOnCompletion <= 0 ||
                           await MarkMessageAsSentAsync(updateMessageIdOnCompletion, response.DataInString);
                }
            }

            return false;
        }
        catch (Exception exc)
        {
            OeCore.LogError(exc.Message, exc);
            return false;
        }
    }

    #region Transformers

    /// <summary>
    /// Builds a SendGrid address from a contact's primary email and a "First Last" display name
    /// without validating the email; when both names are missing the name is a single space.
    /// </summary>
    private static EmailAddress GetEmailAddress(Contact contact)
    {
        return new(contact.PrimaryEmail, contact.FirstName + " " + contact.LastName);
    }

    private static EmailAddress GetEmailAddress(TorroZoUser user)
    {
        // A null user gives null; otherwise the user's email is taken without validation and named
        // after the associated contact, or " " when both names are missing.
        return user == null ? null : new(user.Email, user.AssociatedContactFirstName + " " + user.AssociatedContactLastName);
    }

    public static EmailAddress GetEmailAddress(string email, string displayName = null)
    {
        try
        {
            if (email.IsNotNullOrEmpty())
            {
                var emailAddress = new MailboxAddress(displayName.IsNotNullOrEmpty() ? displayName : email, email);
                if (emailAddress?.Address.IsNotNullOrEmpty() == true)
                {
                    return new EmailAddress(emailAddress.Address, emailAddress.Name);
                }
            }
        }
        catch
        {
        }

        return null;
    }

    /// <summary>
    /// Keeps, in input order, only the numbers GetPhoneNumber accepts; a null or empty list gives
    /// an empty list, never null.
    /// </summary>
    private static List<string> GetPhoneNumbers(List<string> numbers)
    {
        List<string> result = new();
        if (numbers?.Count > 0)
        {
            numbers.ForEach(number =>
            {
                var outcome = GetPhoneNumber(number);
                if (outcome.IsNotNullOrEmpty())
                {
                    result.Add(outcome);
                }
            });
        }

        return result;
    }

    /// <summary>
    /// Parses with libphonenumber, using the configured default country as the region for numbers
    /// without a country prefix. Only valid numbers come back, as "+" plus country code plus
    /// national number; e.g. country code 44 with 7911123456 gives "+447911123456". Null or
    /// unparsable input is logged and yields null.
    /// </summary>
    private static string GetPhoneNumber(string numberValue)
    {
        var phoneUtil = PhoneNumberUtil.GetInstance();
        try
        {
            var intlNumber = phoneUtil.Parse(numberValue, OeCore.InstanceDefault?.TwilioDefaultCountryCode);
            if (phoneUtil.IsValidNumber(intlNumber))
            {
                return $"+{intlNumber.CountryCode}{intlNumber.NationalNumber}";
            }
        }
        catch (Exception exc)
        {
            OeCore.LogError(exc.Message, exc);
        }

        return null;
    }

    /// <summary>
    /// Drops entries that GetEmailAddress rejects; never returns null.
    /// </summary>
    private static List<EmailAddress> GetEmailAddresses(List<string> emails)
    {
        var result = new List<EmailAddress>();
        if (emails?.Count > 0)
        {
            foreach (var email in emails)
            {
                var outcome = GetEmailAddress(email);
                if (outcome != null)
                {
                    result.Add(outcome);
                }
            }
        }

        return result;
    }

    #endregion

    #region Static Properties

    /// <summary>
    /// A new instance is built on each access, so a caller's changes never carry over to later
    /// calls.
    /// </summary>
    private static EmailAddress SysAdminNotificationEmail =>
        new EmailAddress()
        {
            Email = "notify@notifications.example",
            Name = "TorroZo System Notification"
        };

    private static List<EmailAddress> TorroZoMonitoringEmail =>
        OeCore.InstanceDefault?.EmailBccMonitorAddresses?.Split(new[] { ';', ',' }, StringSplitOptions.None).ToList()
            .Select(item => new EmailAddress(item)).ToList();

    /// <summary>
    /// Same splitting for the SMS monitoring numbers; the entries are not normalized, and
    /// SendSmsAsync passes them on as given.
    /// </summary>
    private static List<string> TorroZoMonitoringSmsNumbers =>
        OeCore.InstanceDefault?.SmsBccMonitorAddresses?.Split(new[] { ';', ',' }, StringSplitOptions.None).ToList();

    #endregion
}
