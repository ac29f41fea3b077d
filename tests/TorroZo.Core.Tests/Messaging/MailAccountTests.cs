/*
 * Exercises MailAccountManager against the shared store and mail backend. Account rows inserted
 * through EntityStore feed the authorization, domain and spam-report queries. Mailbox calls work
 * by a user name and by mailbox ids that must first be read from GetMailboxesAsync. Each test
 * makes fresh ids with TestHost.NewId, so rows from other runs cannot change the counts it
 * asserts. The mailbox test is order-bound: a message is uploaded before it is listed, read, moved
 * and purged, and a draft is delivered before Sent Mail holds anything.
 */
using MimeKit;
using TorroZo.Common.Messaging;
using TorroZo.Core.Messaging;
using TorroZo.Data;
using TorroZo.Restme.WildDuck.Models.Mailbox.TransferObjects;
using TorroZo.Restme.WildDuck.Models.Message;
using TorroZo.Restme.WildDuck.Models.Message.TransferObjects;

namespace TorroZo.Core.Tests.MessagingTests;

public class MailAccountTests
{
    [Fact]
    public async Task AuthorizedAccountsIncludeSharedOnesButOnlyOwnedOnesAuthorizeTheUser()
    {
        // Fresh owner, user and domain ids make each query below match only the rows inserted
        // here.
        long accountId = TestHost.NewId(), userId = TestHost.NewId(), domainId = TestHost.NewId();
        var own = await EntityStore.InsertAsync(new MailAccount
            { OwnerAccountId = accountId, OwnerUserId = userId, DomainId = domainId, LoginPassword = "secret", Status = EntityStatus.Active });
        // This account belongs to another owner but lists the user in AuthorizedUserIds.
        var shared = await EntityStore.InsertAsync(new MailAccount { OwnerAccountId = TestHost.NewId(), AuthorizedUserIds = [userId], Status = EntityStatus.Active });

        // Both accounts are listed for the user, the owned one before the shared one, as the
        // expected sequence requires.
        Assert.Equal([own.Id, shared.Id], (await MailAccountManager.GetAuthorizedMailAccountsAsync(accountId, userId)).Select(a => a.Id));
        Assert.Equal(own.Id, (await MailAccountManager.AuthorizedMailAccountUserAsync(accountId, userId, own.Id)).Id);
        // The shared account returns null here even though it appeared in the list above.
        Assert.Null(await MailAccountManager.AuthorizedMailAccountUserAsync(accountId, userId, shared.Id));
        // Only the owned account carries the domain id, so the Active-filtered domain query yields
        // that single row.
        Assert.Equal(own.Id, Assert.Single(await MailAccountManager.GetMailAccountsByDomainIdAsync(domainId, [EntityStatus.Active])).Id);
        var read = await MailAccountManager.GetMailAccountAsync(own.Id);
        // The stored LoginPassword was "secret"; after Sanitize the read copy holds null.
        read.Sanitize();
        Assert.Null(read.LoginPassword);
    }

    [Fact]
    public async Task RefreshedSpamReportDateTakesTheAccountOutOfTheDueList()
    {
        // A new account with no report yet is due at the current time.
        var account = await EntityStore.InsertAsync(new MailAccount { OwnerAccountId = TestHost.NewId(), Status = EntityStatus.Active });
        Assert.Contains((await MailAccountManager.GetMailAccountsForSpamReportAsync(DateTime.UtcNow)), a => a.Id == account.Id);
        await MailAccountManager.RefreshMailAccountSpamReportDateAsync(account.Id);
        // Once refreshed, the account is not returned even for a cutoff one minute before now.
        Assert.DoesNotContain((await MailAccountManager.GetMailAccountsForSpamReportAsync(DateTime.UtcNow.AddMinutes(-1))), a => a.Id == account.Id);
    }

    [Fact]
    public async Task MailboxMessagesAreUploadedReadMovedDeliveredAndDeleted()
    {
        // The prefixed fresh id gives a user name unique to this run, whose mailbox list includes
        // INBOX, Drafts and Trash.
        var user = $"u{TestHost.NewId()}";
        var boxes = await MailAccountManager.GetMailboxesAsync(user, new GetMailboxesRequest());
        string inbox = boxes.Single(b => b.Path == "INBOX").Id, drafts = boxes.Single(b => b.Path == "Drafts").Id, trash = boxes.Single(b => b.Path == "Trash").Id;
        var from = new WdMessageAddress { Address = "a@shop.example.com" };
        // An upload carrying only a sender, with no subject or body, returns null.
        Assert.Null(await MailAccountManager.UploadMailboxMessageAsync(user, inbox, new UploadMessageRequest { From = from }));
        var uploaded = await MailAccountManager.UploadMailboxMessageAsync(user, inbox, new UploadMessageRequest
        {
            Subject = "Order", From = from, Text = "Hello", Unseen = true,
            Attachments = [new UploadAttachment { Filename = "a.txt", ContentType = "text/plain", Content = Convert.ToBase64String("data"u8.ToArray()) }]
        });
        // The result's Data holds a WdMessageRef whose Id addresses the message in every later
        // call.
        var id = ((WdMessageRef)uploaded.Data).Id;

        // Unseen = true at upload is what puts the message in the unread-only page.
        var page = await MailAccountManager.GetMailboxMessagesAsync(0, 10, user, inbox, unreadOnly: true);
        Assert.Equal("Order", Assert.Single(page.Results).Subject);
        // markAsSeen: true is why the second unread-only listing below comes back empty.
        var detail = await MailAccountManager.GetMailboxMessageDetailsAsync(user, inbox, id, markAsSeen: true);
        // The attachment id comes from the message details; the stream is disposed by using and
        // reads back as the base64-encoded "data".
        using var attachment = await MailAccountManager.GetMailboxMessageAttachmentAsync(user, inbox, id, detail.Attachments[0].Id);
        Assert.Equal("data", new StreamReader(attachment).ReadToEnd());
        Assert.Empty((await MailAccountManager.GetMailboxMessagesAsync(0, 10, user, inbox, unreadOnly: true)).Results);

        // The message id is passed as a string; Data is a tuple whose second item counts the
        // messages moved, here 1.
        var moved = await MailAccountManager.UpdateMailboxMessageAsync(user, inbox, new UpdateMessageRequest { Message = id.ToString(), MoveTo = trash });
        Assert.Equal(1L, (((int[], long))moved.Data).Item2);
        Assert.True(await MailAccountManager.PurgeMailboxAsync(user, trash));

        // Draft = true stores the message in Drafts so it can be submitted afterwards.
        var draft = (WdMessageRef)(await MailAccountManager.UploadMailboxMessageAsync(user, drafts, new UploadMessageRequest { Subject = "Quote", From = from, Draft = true })).Data;
        // Delivering the draft puts a copy in the mailbox with path "Sent Mail", found below.
        Assert.True((await MailAccountManager.DeliverMailboxMessageAsync(user, drafts, draft.Id, new SubmitStoredMessageRequest())).Success);
        // A null request still returns the mailbox list.
        var sent = (await MailAccountManager.GetMailboxesAsync(user, null)).Single(b => b.Path == "Sent Mail");
        var sentId = Assert.Single((await MailAccountManager.GetMailboxMessagesAsync(0, 10, user, sent.Id)).Results).Id;
        // sentId + 1 names no message in that mailbox, so the batch delete reports failure.
        Assert.False((await MailAccountManager.DeleteMailboxMessagesAsync(user, [new DeleteMessageRequest { Mailbox = sent.Id, Id = sentId + 1 }])).Success);
        Assert.True(await MailAccountManager.DeleteMailboxMessageAsync(user, sent.Id, sentId));
    }

    [Fact]
    public async Task QuarantinedMailIsListedByMailboxThenRedeliveredOrDeleted()
    {
        // Each courier's SearchIndexId is this unique address plus a letter.
        var mailbox = $"q{TestHost.NewId()}@shop.example.com";
        // "a" and "b" are held messages; "c" is marked dropped.
        foreach (var (id, dropped) in new[] { ("a", false), ("b", false), ("c", true) })
            await EntityStore.InsertAsync(new TorroZoMailMessageCourier { SearchIndexId = mailbox + id, RecipientMailbox = mailbox, IsDropped = dropped, ReceivedOnUtc = DateTime.UtcNow });

        // The default listing counts only the two couriers not dropped.
        Assert.Equal(2, (await MailAccountManager.GetQuarantineMessagesAsync(0, 10, mailbox)).Count);
        Assert.True(await MailAccountManager.DeliverQuarantinedMessageAsync(mailbox + "a"));
        // fromDroppedMessages: true lets the delete reach the dropped courier "c".
        Assert.True(await MailAccountManager.DeleteQuarantinedMessageAsync(mailbox + "c", fromDroppedMessages: true));
        // Once redelivered, "a" is no longer found in quarantine.
        Assert.Null(await MailAccountManager.GetQuarantineMessageAsync(mailbox + "a"));
        Assert.Equal(mailbox + "b", Assert.Single(await MailAccountManager.GetQuarantineMessagesAsync(0, 10, mailbox)).SearchIndexId);
        // With "c" deleted, the dropped listing is empty.
        Assert.Empty(await MailAccountManager.GetQuarantineMessagesAsync(0, 10, mailbox, searchDroppedEmails: true));
    }

    [Fact]
    public void MimeMessageMapsToAQuarantinedSummaryWithAShortIntro()
    {
        // The HTML body wraps a run of 600 characters in a paragraph tag.
        var message = new MimeMessage { Subject = "Hi", Body = new TextPart("html") { Text = "<p>" + new string('x', 600) + "</p>" } };
        message.From.Add(new MailboxAddress("Ann", "ann@example.com"));
        message.To.Add(new MailboxAddress("Bob", "bob@example.com"));

        var info = message.ToWdMessageBaseInfo();

        Assert.Equal(("ann@example.com", "Quarantined"), (info.From.Address, info.Mailbox));
        // The intro keeps 500 characters of the text without markup and appends "...": 600 x's
        // become 500 plus three dots.
        Assert.Equal(new string('x', 500) + "...", info.Intro);
        Assert.Equal("bob@example.com", Assert.Single(info.To).Address);
    }
}
