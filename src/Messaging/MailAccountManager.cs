/*
 * Exposes static async methods over two back ends. Mail-account records and quarantined messages
 * go through MailAccountCommand and MessageCommand. Mailboxes, messages and attachments go through
 * WildDuck API helpers, all sharing one lazily created WdApi client. Most methods first check
 * their ids or strings, and on bad input they return an empty collection, null, false or a failed
 * result without calling out. Remote responses are reduced by testing Success against true, so a
 * null response counts as failure.
 */
using TorroZo.Common.Messaging;
using TorroZo.Data.Messaging;
using TorroZo.Restme.Utils;
using TorroZo.Restme.WildDuck;
using TorroZo.Restme.WildDuck.Apis;
using TorroZo.Restme.WildDuck.Models;
using TorroZo.Restme.WildDuck.Models.Mailbox;
using TorroZo.Restme.WildDuck.Models.Mailbox.TransferObjects;
using TorroZo.Restme.WildDuck.Models.Message;
using TorroZo.Restme.WildDuck.Models.Message.TransferObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GetMessagesRequest = TorroZo.Restme.WildDuck.Models.Message.TransferObjects.GetMessagesRequest;

namespace TorroZo.Core.Messaging;

public class MailAccountManager
{
   /// <summary>
   /// Holds the single client shared by every caller of this class; it stays null until WdApi is
   /// first read.
   /// </summary>
   private static WildDuckApi api;
   public static WildDuckApi WdApi
   {
      get
      {
         // The endpoint and API key are read from OeCore.Instance only when the client is first
         // built, so later changes to those settings do not reach the cached client.
         if (api == null)
         {
            api = WildDuckApi
               .Instance(OeCore.Instance.WildDuckServerEndpoint, OeCore.Instance.WildDuckServerApiKey);
            return api;
         }
         return api;
      }
   }


   public static Task<MailAccountCollection> GetAuthorizedMailAccountsAsync(long accountId, long userId)
   {
      // Both ids must be positive; zero or a negative id yields a completed task with an empty
      // collection, and no query is made.
      if (accountId <= 0 || userId <= 0)
      {
         return Task.FromResult(new MailAccountCollection());
      }
      return MailAccountCommand.GetAuthorizedMailAccountsAsync(accountId, userId, false);
   }

   public static Task<MailAccountCollection> GetMailAccountsByDomainIdAsync(long domainId,
                                                                            EntityStatus[] statuses = null)
   {
      if (domainId <= 0)
      {
         return Task.FromResult(new MailAccountCollection());
      }

      // A null statuses array is forwarded unchanged, so any status filtering for that case is
      // left to MailAccountCommand.
      return MailAccountCommand.GetMailAccountsByDomainIdAsync(domainId, statuses);
   }

   public static Task<MailAccountCollection> GetMailAccountsForSpamReportAsync(DateTime lastCheckpoint)
   {
      // No check is made on the checkpoint; it is handed straight to the command layer.
      return MailAccountCommand.GetMailAccountsForSpamReportAsync(lastCheckpoint);
   }

   public static Task<MailAccount> GetMailAccountAsync(long mailAccountId)
   {
      // A non-positive id returns a completed task holding null instead of querying.
      if (mailAccountId <= 0)
      {
         return Task.FromResult(null as MailAccount);
      }

      return MailAccountCommand.GetMailAccountAsync(mailAccountId);
   }

   public static async Task<MailAccount> AuthorizedMailAccountUserAsync(long accountId, long userId,
                                                                        long mailAccountId)
   {
      // Reuses the authorized lookup, so non-positive account or user ids end up with an empty
      // list here and a null result.
      var mailAccounts = await GetAuthorizedMailAccountsAsync(accountId, userId);
      // The match needs both the requested id and ownership by the same account. For example, with
      // accountId 5 and mailAccountId 12, an entry with Id 12 but OwnerAccountId 7 is skipped and
      // null is returned.
      return mailAccounts?.FirstOrDefault(i => i.Id == mailAccountId && i.OwnerAccountId == accountId);
   }


   public static async Task<List<WdMailboxInfo>> GetMailboxesAsync(string integratedMailAccountUserId,
                                                                   GetMailboxesRequest request)
   {
      var resp = await WdMailboxApi.GetMailboxesAsync(WdApi, integratedMailAccountUserId, request);
      // A null or unsuccessful response becomes an empty list, so callers cannot tell a failed
      // call from a user with no mailboxes.
      return resp?.Success == true ? resp.Results : new List<WdMailboxInfo>();
   }


   public static async Task<bool> PurgeMailboxAsync(string integratedMailAccountUserId, string mailboxId)
   {
      // Removes every message in the mailbox in one call; the result is true only when the
      // response reports success.
      var resp = await WdMessageApi.DeleteAllMessagesAsync(WdApi, integratedMailAccountUserId, mailboxId);
      return resp?.Success == true;
   }


   /// <summary>
   /// The raw response is returned as is, and it may be null; paging cursors and the page number
   /// are both forwarded, and the API decides which one applies.
   /// </summary>
   public static async Task<WdBaseEntityCollectionResponse<WdMessageBaseInfo>> GetMailboxMessagesAsync(int pageIndex,
                                                                      int pageSize,
                                                                      string mailboxUserId,
                                                                      string mailboxId,
                                                                      bool? unreadOnly = null,
                                                                      bool? includeMetaData = null,
                                                                      bool? includeThreadMessageCount = null,
                                                                      string sortOrder = null,
                                                                      string nextCursor = null,
                                                                      string previousCursor = null)
   {
      // The user and mailbox ids are passed both as call arguments and inside the request body.
      return await WdMessageApi.GetMessagesAsync(WdApi, mailboxUserId, mailboxId, new GetMessagesRequest
      {
         Limit = pageSize,
         Mailbox = mailboxId,
         Next = nextCursor,
         Previous = previousCursor,
         Order = sortOrder,
         Page = pageIndex + 1,
         Unseen = unreadOnly,
         User = mailboxUserId,
         MetaData = includeMetaData,
         ThreadCounters = includeThreadMessageCount
      });
   }

   public static async Task<TorroZoMailMessageCourierCollection> GetQuarantineMessagesAsync(int pageIndex,
                                                                                                  int pageSize,
                                                                                                  string recipientMailbox,
                                                                                                  DateTime? receivedOnUtcFrom = null,
                                                                                                  bool searchDroppedEmails = false)
   {
      // Quarantine listing does not touch WildDuck; it is answered by the message command layer
      // with the same paging arguments.
      return await MessageCommand.GetTorroZoMailQuarantinedMessagesAsync(pageIndex,
                                                                        pageSize,
                                                                        recipientMailbox,
                                                                        receivedOnUtcFrom,
                                                                        searchDroppedEmails);
   }


   public static Task<WdMessageDetail> GetMailboxMessageDetailsAsync(string mailboxUserId,
                                                                     string mailboxId,
                                                                     long messageId, bool markAsSeen = false)
   {
      // markAsSeen is forwarded unchanged and stays false unless the caller sets it.
      return WdMessageApi.GetMessageAsync(WdApi, mailboxUserId, mailboxId, messageId, markAsSeen);
   }

   public static async Task<bool> DeleteMailboxMessageAsync(string mailboxUserId, string mailboxId, long messageId)
   {
      // The API takes the message id as a string, so the numeric id is converted here.
      var resp = await WdMessageApi.DeleteMessageAsync(WdApi, mailboxUserId, mailboxId, messageId.ToString());
      return resp?.Success == true;
   }

   public static Task<DeleteMessagesResult> DeleteMailboxMessagesAsync(string mailboxUserId,
                                                                       DeleteMessageRequest[] requests)
   {
      // A non-empty user id and at least one deletion request are required; otherwise a failed
      // result carrying an error text is returned, and no remote call is made.
      if (mailboxUserId.IsNotNullOrEmpty() && requests != null && requests.Length > 0)
      {
         return WdMessageApi.DeleteMessagesAsync(WdApi, mailboxUserId, requests);
      }

      return Task.FromResult(new DeleteMessagesResult()
      {
         Success = false,
         Error = "Invalid mail account or deletion request"
      });
   }

   public static async Task<ResponseMessage> UploadMailboxMessageAsync(string mailboxUserId,
                                                                       string mailboxId,
                                                                       UploadMessageRequest message)
   {
      // Needs a mailbox id, a non-empty subject and a sender address. The user id is not checked.
      // Invalid input returns null rather than a failed ResponseMessage, so callers must test for
      // null.
      if (mailboxId.IsNotNullOrEmpty() && message?.Subject.IsNotNullOrEmpty() == true && message.From?.Address.IsNotNullOrEmpty() == true)
      {
         var resp = await WdMessageApi.UploadMessageAsync(WdApi, mailboxUserId, mailboxId, message);
         // The remote reply's Message, Success flag and Error are mapped into Data, Success and
         // Message, and a null reply becomes Success false with null Data.
         return new ResponseMessage
         {
            Data = resp?.Message,
            Success = resp?.Success == true,
            Message = resp?.Error
         };
      }
      return null;
   }
   public static async Task<ResponseMessage> UpdateMailboxMessageAsync(string mailboxUserId, string mailboxId, UpdateMessageRequest message)
   {
      // Requires a mailbox id and at least one entry in message.Message; otherwise null is
      // returned without a call.
      if (mailboxId.IsNotNullOrEmpty() && message?.Message?.Length > 0)
      {
         var resp = await WdMessageApi.UpdateMessageAsync(WdApi, mailboxUserId, mailboxId, message);
         return new ResponseMessage
         {
            Data = (NumericUtils.GetIntegerArrayFromString(resp?.Id, ","), NumericUtils.GetLongIntegerValueFromObject(resp?.Updated)),
            Success = resp?.Success == true,
            Message = resp?.Error
         };
      }
      return null;
   }


   public static async Task<ResponseMessage> DeliverMailboxMessageAsync(string mailboxUserId, string mailboxId, long messageId, SubmitStoredMessageRequest deliverRequest)
   {
      // Only the mailbox id and a positive message id are checked; mailboxUserId and
      // deliverRequest pass through unchecked.
      if (mailboxId.IsNotNullOrEmpty() && messageId > 0)
      {
         var resp = await WdMessageApi.SubmitStoredMessageAsync(WdApi, mailboxUserId, mailboxId, messageId, deliverRequest);
         return new ResponseMessage
         {
            Data = resp?.Message,
            Success = resp?.Success == true,
            Message = resp?.Error
         };
      }
      // Unlike upload and update, invalid input here still yields a ResponseMessage object
      // carrying an error text instead of null.
      return new ResponseMessage(null, "Invalid mailbox id or message id", true);
   }


   public static async Task<Stream> GetMailboxMessageAttachmentAsync(string mailboxUserId, string mailboxId, long messageId, string attachmentId)
   {
      // All four identifiers must be present and the message id positive; otherwise null is
      // returned instead of a stream.
      if (mailboxUserId.IsNotNullOrEmpty() && mailboxId.IsNotNullOrEmpty() && messageId > 0 && attachmentId.IsNotNullOrEmpty())
      {
         return await WdMessageApi.DownloadAttachmentAsync(WdApi, mailboxUserId, mailboxId, messageId, attachmentId);
      }
      return null;
   }

   public static Task<TorroZoMailMessageCourier> GetQuarantineMessageAsync(string quarantinedMessageSearchIndexId, bool fromDroppedMessages = false)
   {
      // An empty or null index id short-circuits to a completed null result.
      if (!quarantinedMessageSearchIndexId.IsNotNullOrEmpty())
      {
         return Task.FromResult(null as TorroZoMailMessageCourier);
      }
      return MessageCommand.GetQuarantinedMessageAsync(quarantinedMessageSearchIndexId, fromDroppedMessages);
   }

   public static Task<bool> DeliverQuarantinedMessageAsync(string requestSearchIndexId, bool fromDroppedMessages = false)
   {
      // The id is not checked here; validation is left to MessageCommand, along with the choice
      // between dropped and quarantined storage.
      return MessageCommand.RedeliverQuarantinedMessageAsync(requestSearchIndexId, fromDroppedMessages);
   }

   public static Task<bool> DeleteQuarantinedMessageAsync(string requestSearchIndexId, bool fromDroppedMessages = false)
   {
      // Like redelivery, this passes the id and flag straight through without any check.
      return MessageCommand.DeleteQuarantinedMessageAsync(requestSearchIndexId, fromDroppedMessages);
   }


   public static Task<MailAccount> RefreshMailAccountSpamReportDateAsync(long mailAccountId)
   {
      // No check is made on the id; the command returns the updated account record.
      return MailAccountCommand.RefreshMailAccountSpamReportDateAsync(mailAccountId);
   }
}
