/*
 * Drives outgoing messaging end to end: templates are rendered into stored messages, emails become
 * couriers in the "oemails_out" index, and MailServerManager dispatches couriers to MX hosts taken
 * from records added to DnsStandIn.Records. Delivered mail is read back from the maildir that a
 * local SMTP host writes. SMS and HTTP traffic is checked through TwilioStandIn and
 * TestHost.Listener. Several tests change shared OeCore.Instance settings such as IsInProduction,
 * Elastic or SendGridApiHost; IsInProduction and Elastic are put back in finally blocks.
 * Background delivery is awaited by polling helpers that try up to 50 times, 200 ms apart.
 */
using ARSoft.Tools.Net;
using ARSoft.Tools.Net.Dns;
using DotLiquid;
using Nest;
using Template = DotLiquid.Template;
using TorroZo.Common.Messaging;
using TorroZo.Core.Messaging;
using TorroZo.Core.Messaging.TemplateHelpers;
using TorroZo.Core.Searchers;
using TorroZo.Data;
using TorroZo.Stubs.Dns;
using TorroZo.Stubs.Twilio;

namespace TorroZo.Core.Tests.MessagingTests;

public class MessageSendTests
{
    /// <summary>The mail that the local SMTP host (dev/services.d/smtp.sh) has received with the text in it.</summary>
    private static async Task<string> ReceivedAsync(string text)
    {
        // Scans every file in the maildir's new folder up to 50 times; the delay sits in the
        // increment clause, so it follows each failed scan. Returns null if the text never
        // appears.
        for (var i = 0; i < 50; i++, await Task.Delay(200))
            foreach (var file in System.IO.Directory.GetFiles("/tmp/smtp/maildir/new"))
                if (File.ReadAllText(file) is var mail && mail.Contains(text)) return mail;
        return null;
    }

    private static async Task<TorroZoMessage> SentAsync(long id)
    {
        // Re-reads the message until IsSent is true or 50 polls pass, then returns one more fresh
        // read either way.
        for (var i = 0; i < 50 && !(await MessageManager.GetMessageAsync(id)).IsSent; i++) await Task.Delay(200);
        return await MessageManager.GetMessageAsync(id);
    }

    /// <summary>
    /// One-entry variable map so a template's {{ name }} renders the given value.
    /// </summary>
    private static Dictionary<string, TorroZoMessageVariable> Vars(string name) => new() { ["name"] = new() { VariableName = "name", Data = name } };

    [Fact]
    public async Task ATemplatedEmailIsQueuedAsCouriersPerDomainAndDeliveredToTheirMxHosts()
    {
        // The tag makes both domains unique, so MX records added by other runs cannot match.
        var tag = TestHost.NewId().ToString();
        string shop = $"shop{tag}.example", gamma = $"gamma{tag}.example";
        // shop gets two MX records, preference 10 on an unresolvable host and 20 on the local one;
        // gamma has one local record.
        foreach (var (domain, preference, host) in new[] { (shop, 20, "127.0.0.1"), (shop, 10, "no-such-host.invalid"), (gamma, 5, "127.0.0.1") })
            DnsStandIn.Records.Add(new MxRecord(DomainName.Parse(domain), 60, (ushort)preference, DomainName.Parse(host)));
        // The doubled braces in the interpolated string yield the Liquid expression {{ name }} in
        // the first recipient; IndividualMessageToRecipient yields one message per recipient.
        var template = await MessageTemplateManager.CreateNewTemplateAsync(new TorroZoMessageTemplate
        {
            AccountId = TestHost.NewId(), MessageType = TorroZoMessageType.Email, RecipientAddressesInString = $"{{{{ name }}}}@{shop};dan@{gamma}",
            IndividualMessageToRecipient = true, MessageSenderAddress = $"noreply@{shop}", MessageTitle = "Hello {{ name }}", MessageContent = "<p>Hi</p>"
        });
        // With name "bob" the recipients render to bob at shop and dan at gamma, each stored in
        // quoted display-name form.
        var messages = await MessageManager.SendMessageFromTemplateAsync(Vars("bob"), template.AccountId, associatedTemplate: template);
        Assert.Equal([$"\"bob@{shop}\" <bob@{shop}>", $"\"dan@{gamma}\" <dan@{gamma}>"],
            (await Task.WhenAll(messages.Select(m => MessageManager.GetMessageAsync(m.Id)))).Select(m => m.RecipientAddressesInString));

        // Finds the single courier indexed for a message id.
        async Task<TorroZoMailMessageCourier> CourierOf(TorroZoMessage m) =>
            Assert.Single(await PlatformIndex.IndexQueryAsync<TorroZoMailMessageCourier>("oemails_out", q => q.Term(c => c.TorroZoMessageId, m.Id)));
        var (toShop, toGamma) = (await CourierOf(messages[0]), await CourierOf(messages[1]));
        // Each courier's delivery record matches only the recipient of its own domain.
        Assert.Equal([$"bob@{shop}", $"dan@{gamma}"], toShop.MxDeliveryRecord.MatchedRecipients.Concat(toGamma.MxDeliveryRecord.MatchedRecipients));
        // Hosts are listed by preference, lowest first, so the unresolvable preference-10 host
        // comes before 127.0.0.1.
        Assert.Equal(["no-such-host.invalid", "127.0.0.1"], toShop.MxRecipientHostsAvailable);
        // Dispatch tries the hosts in that order: the first fails and the second succeeds, giving
        // [false, true].
        Assert.Equal([false, true], (await MailServerManager.DispatchEmailMessageAsync(toShop, "mx.shop.example", "127.0.0.1")).DispatchResults.Select(r => r.IsMailDispatchedSuccessful));
        Assert.Equal([true], (await MailServerManager.DispatchEmailMessageAsync(toGamma, "mx.shop.example", "127.0.0.1")).DispatchResults.Select(r => r.IsMailDispatchedSuccessful));
        Assert.Contains("Hello bob", await ReceivedAsync($"bob@{shop}"));
        Assert.Contains("Hello bob", await ReceivedAsync($"dan@{gamma}"));
        // Messages are marked sent in the background, hence the polling helper.
        Assert.True((await SentAsync(messages[0].Id)).IsSent);
        // ResponseContent keeps the serialized dispatch results.
        Assert.Contains("\"IsMailDispatchedSuccessful\":true", (await SentAsync(messages[1].Id)).ResponseContent);

        (template.MessageSenderAddress, template.MessageSenderType) = ("", TorroZoMessageSenderType.SysAdmin); // the account has no admin
        // With an empty sender address and SysAdmin as sender type, no messages are produced.
        Assert.Empty(await MessageManager.SendMessageFromTemplateAsync(Vars("bob"), template.AccountId, associatedTemplate: template));
    }

    [Fact]
    public async Task PlainEmailGoesThroughTheSmtpRelayOrSendGridToTheMonitorOutsideProduction()
    {
        var tag = TestHost.NewId().ToString();
        var from = MessageManager.GetEmailAddress("ann@shop.example", "Ann");
        // Outside production the relay delivers to the monitor address; the received mail names
        // the monitor and not bob.
        Assert.True(await MessageManager.SendEmailAsync(from, [MessageManager.GetEmailAddress("bob@shop.example")], null, null,
            "Relay " + tag, "<p>Hi</p>", useInternalMailDispatcher: false, useSmtpRelay: true));
        var relayed = await ReceivedAsync("Relay " + tag);
        Assert.Contains("monitor@shop.example", relayed);
        Assert.DoesNotContain("bob@shop.example", relayed);

        // The listener replaces the SendGrid API host so request bodies can be inspected.
        using var sendGrid = new TestHost.Listener();
        OeCore.Instance.SendGridApiHost = sendGrid.Url;
        // A stored message lets SendEmailAsync mark it sent after the SendGrid call succeeds.
        var stored = await MessageManager.CreateNewMessageAsync(new TorroZoMessage { AssociatedMessageTemplateId = 1, RecipientAddressesInString = "bob@shop.example" });
        Assert.True(await MessageManager.SendEmailAsync(from, [MessageManager.GetEmailAddress("bob@shop.example")], null, null,
            "Grid", "<p>Hi</p>", stored.Id, useInternalMailDispatcher: false, useSendgrid: true));
        Assert.Contains("monitor@shop.example", sendGrid.Bodies[0]);
        Assert.DoesNotContain("bob@shop.example", sendGrid.Bodies[0]);
        Assert.True((await MessageManager.GetMessageAsync(stored.Id)).IsSent);

        // The internal dispatcher: couriers for the monitor outside production, for every recipient (cc too) in production.
        Assert.True(await MessageManager.SendEmailAsync(from, [MessageManager.GetEmailAddress("bob@shop.example")], null, null, "Out", "<p>Hi</p>", stored.Id));
        // Restored in the finally block so later tests see the flag false again.
        OeCore.Instance.IsInProduction = true;
        try { Assert.True(await MessageManager.SendEmailAsync(from, [MessageManager.GetEmailAddress("bob@shop.example")], [MessageManager.GetEmailAddress("cy@shop.example")], null, "Out", "<p>Hi</p>", stored.Id)); }
        finally { OeCore.Instance.IsInProduction = false; }
        // The stored message has two couriers, one from each internal send above; sorting makes
        // the order stable, with the bob-and-cy list before the monitor.
        Assert.Equal(["bob@shop.example,cy@shop.example", "monitor@shop.example"], (await PlatformIndex.IndexQueryAsync<TorroZoMailMessageCourier>("oemails_out",
            q => q.Term(c => c.TorroZoMessageId, stored.Id))).Select(c => string.Join(",", c.MxDeliveryRecord.MatchedRecipients)).Order());
        var elastic = OeCore.Instance.Elastic;
        OeCore.Instance.Elastic = new ElasticClient(new Uri("http://127.0.0.1:9")); // the search index is down
        // With the index unreachable the send returns false without throwing, and the original
        // client is restored afterwards.
        try { Assert.False(await MessageManager.SendEmailAsync(from, [MessageManager.GetEmailAddress("bob@shop.example")], null, null, "Down", "<p>Hi</p>")); }
        finally { OeCore.Instance.Elastic = elastic; }
    }

    [Fact]
    public async Task SmsAndDocumentsAreMadeFromTemplatesAndWebhooksRetry()
    {
        var accountId = TestHost.NewId();
        // The recipient number contains spaces, which the stored message no longer has.
        var sms = await MessageTemplateManager.CreateNewTemplateAsync(new TorroZoMessageTemplate
        {
            AccountId = accountId, MessageType = TorroZoMessageType.SMS, RecipientAddressesInString = "+44 20 7123 4567",
            MessageSenderAddress = "+442071234568", MessageContent = "Hi {{ name }}"
        });
        Assert.Single(await MessageManager.SendMessageFromTemplateAsync(Vars("bob"), accountId, associatedTemplate: sms));
        var stored = Assert.Single(await MessageManager.GetMessagesAsync(0, 10, TorroZoMessageType.SMS, associatedTemplateId: sms.Id));
        // The stored SMS holds the normalized number, the rendered text and IsSent true.
        Assert.Equal(("+442071234567", "Hi bob", true), (stored.RecipientAddressesInString, stored.Content, stored.IsSent));
        // Outside production the text reaches only the monitor numbers, none the recipient.
        Assert.Contains("Hi bob", TwilioStandIn.TextsTo(OeCore.Instance.SmsBccMonitorAddresses));
        Assert.Empty(TwilioStandIn.TextsTo("+442071234567"));
        OeCore.Instance.IsInProduction = true;
        // In production the rendered text reaches the recipient's number.
        try { await MessageManager.SendMessageFromTemplateAsync(Vars("ann"), accountId, associatedTemplate: sms); }
        finally { OeCore.Instance.IsInProduction = false; }
        Assert.Equal(["Hi ann"], TwilioStandIn.TextsTo("+442071234567"));
        // Two semicolon-separated recipients give two messages, in the same order.
        sms.RecipientAddressesInString = "+442071234567;+442071234566";
        var two = await MessageManager.SendMessageFromTemplateAsync(Vars("cy"), accountId, associatedTemplate: sms);
        Assert.Equal(["+442071234567", "+442071234566"], (await Task.WhenAll(two.Select(m => MessageManager.GetMessageAsync(m.Id)))).Select(m => m.RecipientAddressesInString));
        Assert.False(await MessageManager.SendSmsAsync(sms.MessageSenderAddress, null, null, [OeCore.Instance.SmsBccMonitorAddresses], null, "", stored.Id)); // Twilio refuses an empty text

        // A document template is rendered into Content like any other message.
        var document = await MessageTemplateManager.CreateNewTemplateAsync(new TorroZoMessageTemplate
            { AccountId = accountId, MessageType = TorroZoMessageType.PrintableDocument, IsDocument = true, MessageContent = "Invoice for {{ name }}" });
        Assert.Equal("Invoice for bob", Assert.Single(await MessageManager.SendMessageFromTemplateAsync(Vars("bob"), accountId, associatedTemplate: document)).Content);

        // The listener fails the first two requests, then replies "ok".
        using var hook = new TestHost.Listener { FailFirst = 2, Reply = "ok" };
        // The webhook succeeds on its third attempt, giving three bodies, and the reply is saved
        // as the message's ResponseContent.
        Assert.True(await MessageManager.SendWebhookAsync(new Uri(hook.Url), HttpMethod.Post, new { a = 1 }, stored.Id));
        Assert.Equal(3, hook.Bodies.Count);
        Assert.Equal("ok", (await MessageManager.GetMessageAsync(stored.Id)).ResponseContent);
        // With ten failures scheduled, the next call gives up after four attempts, taking the
        // count from 3 to 7.
        hook.FailFirst = 10;
        Assert.False(await MessageManager.SendWebhookAsync(new Uri(hook.Url), HttpMethod.Post, new { a = 1 }));
        Assert.Equal(7, hook.Bodies.Count);
    }

    [Fact]
    public async Task TheServerKnowsItsPublicIpAndWhetherItMayDeliver()
    {
        // The listener answers with the IP text and is the only discovery URL.
        using var discovery = new TestHost.Listener { Reply = "127.0.0.1" };
        OeCore.Instance.PublicIpDiscoveryUrls = [discovery.Url];
        var ip = await MailServerManager.GetCurrentServerIpAsync();
        Assert.Equal("127.0.0.1", ip);
        // An Active server registered under that IP is authorized for it but not for another IP.
        var server = await EntityStore.InsertAsync(new TorroZoMailServer("mx" + TestHost.NewId(), ip) { Status = EntityStatus.Active });
        Assert.Contains(await MailServerManager.GetAuthorizedMailServersByIpAsync(ip), s => s.Id == server.Id);
        Assert.DoesNotContain(await MailServerManager.GetAuthorizedMailServersByIpAsync("10.0.0.1"), s => s.Id == server.Id);
        Assert.Contains(await MailServerManager.GetAllAuthorizedMailServersAsync(), s => s.Id == server.Id);
    }

    [Fact]
    public void LiquidFiltersFormatNumbersAndDates()
    {
        // Registering FormatFilter makes oestring and oedate usable in parsed templates.
        Template.RegisterFilter(typeof(FormatFilter));
        var hash = Hash.FromAnonymousObject(new { total = 1234.5m, on = new DateTime(2024, 3, 5), never = DateTime.MinValue });
        // oestring with 'N2' turns 1234.5 into "1,234.50"; oedate renders day, short month and
        // year by default, a format argument overrides that, and DateTime.MinValue renders empty.
        Assert.Equal("1,234.50|05 Mar 2024|2024-03|", Template.Parse("{{ total | oestring: 'N2' }}|{{ on | oedate }}|{{ on | oedate: 'yyyy-MM' }}|{{ never | oedate }}").Render(hash));
    }
}
