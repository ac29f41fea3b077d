/*
 * Covers lookup and editing of message templates and senders, and the variable builders that feed
 * template rendering. Templates are found by account plus an optional site, workflow task or
 * system action id, and a site's own template wins over the general one. Senders are filtered by
 * type and removed by id. GetWebhookDataAsync returns either the variables of the workflow's
 * target type or a chat text whose shape TemplateJsonConfig selects. The promotion and spam-report
 * helpers build named variables, and a document template renders from them without being saved.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Customers;
using TorroZo.Common.Promotions;
using TorroZo.Common.Messaging;
using TorroZo.Common.Workflows;
using TorroZo.Core.Messaging;
using TorroZo.Core.Messaging.TemplateHelpers;
using TorroZo.Core.Promotions.MessageTemplates;
using TorroZo.Core.Workflows;
using TorroZo.Data;

namespace TorroZo.Core.Tests.MessagingTests;

public class MessageTemplateTests
{
    [Fact]
    public async Task TemplatesAreFoundByTaskOrActionWithTheSiteOnesFirst()
    {
        var accountId = TestHost.NewId();
        // One fresh account gets a general "welcome" template, one tied to site 5 and one tied to
        // workflow task 9.
        var general = await MessageTemplateManager.CreateNewTemplateAsync(new TorroZoMessageTemplate { AccountId = accountId, SystemDefinedActionId = "welcome" });
        var ofSite = await MessageTemplateManager.CreateNewTemplateAsync(new TorroZoMessageTemplate { AccountId = accountId, SiteId = 5, SystemDefinedActionId = "welcome" });
        var ofTask = await MessageTemplateManager.CreateNewTemplateAsync(new TorroZoMessageTemplate { AccountId = accountId, AssociatedWorkflowTaskId = 9 });
        // Site 5 has its own template, so it wins; site 6 has none, so the general one is
        // returned.
        Assert.Equal(ofSite.Id, (await MessageTemplateManager.GetTemplateAsync(accountId, 5, 0, "welcome")).Id);
        Assert.Equal(general.Id, (await MessageTemplateManager.GetTemplateAsync(accountId, 6, 0, "welcome")).Id);
        Assert.Equal(ofTask.Id, (await MessageTemplateManager.GetTemplateAsync(accountId, associatedWorkflowTaskId: 9)).Id);
        // With no site, task or action id given, nothing matches and null comes back.
        Assert.Null(await MessageTemplateManager.GetTemplateAsync(accountId));

        ofTask.MessageTitle = "t";
        Assert.Equal("t", (await MessageTemplateManager.UpdateTemplateAsync(ofTask)).MessageTitle);
        // All three templates belong to the account, so the query counts 3 before the delete.
        Assert.Equal(3, (await MessageTemplateManager.GetTemplatesAsync(new TorroZoMessageTemplateQuery { AccountId = accountId })).Count);
        Assert.True(await MessageTemplateManager.DeleteTemplateAsync(ofTask.Id));
        Assert.Null(await MessageTemplateManager.GetTemplateByIdAsync(ofTask.Id));
    }

    [Fact]
    public async Task SendersAreFilteredByTypeAndUpdated()
    {
        var accountId = TestHost.NewId();
        var sender = await MessageSenderManager.CreateNewMessageSenderAsync(new TorroZoMessageSender
            { AccountId = accountId, SenderType = TorroZoMessageSenderType.SysAdmin, SenderAddress = "a@x.test" });
        await MessageSenderManager.CreateNewMessageSenderAsync(new TorroZoMessageSender { AccountId = accountId, MessageType = TorroZoMessageType.SMS });
        // A sender with no account or type set is refused with null.
        Assert.Null(await MessageSenderManager.CreateNewMessageSenderAsync(new TorroZoMessageSender()));
        // Only the first sender has the SysAdmin type.
        Assert.Equal(sender.Id, Assert.Single(await MessageSenderManager.GetMessageSendersAsync(accountId, senderType: TorroZoMessageSenderType.SysAdmin)).Id);
        sender.SenderAddress = "b@x.test";
        await MessageSenderManager.UpdateMessageSenderAsync(sender);
        Assert.True(await MessageSenderManager.DeleteMessageSenderAsync(sender.Id));
        // After the delete, the SMS sender is the only one left for the account.
        Assert.Equal(TorroZoMessageType.SMS, Assert.Single(await MessageSenderManager.GetMessageSendersAsync(accountId)).MessageType);
    }

    [Fact]
    public async Task WebhookDataKeepsTheTargetTypesVariablesOrTheChatText()
    {
        // The definition is system-defined and targets Customer, which decides which variables the
        // webhook data keeps.
        var definition = await WorkflowDefinitionManager.CreateDefinitionAsync(new WorkflowDefinition
            { AccountId = TestHost.NewId(), IsSystemDefined = true, TargetSystemEntityFullClassName = typeof(Customer).FullName });
        var variables = new Dictionary<string, TorroZoMessageVariable>
        {
            ["customer"] = new() { VariableName = "customer", Data = new Customer { Id = 3, Name = "Acme" } },
            ["user"] = new() { VariableName = "user", Data = "u" }
        };
        var template = new TorroZoMessageTemplate { Id = 1, AssociatedWorkflowDefinitionId = definition.Id, MessageTitle = "_put" };
        // Only "customer" holds a Customer, so "user" is dropped.
        Assert.Equal(["customer"], (await template.GetWebhookDataAsync(variables)).Keys);
        // With the title "_put", GetWebhookHttpMethod returns PUT.
        Assert.Equal(HttpMethod.Put, template.GetWebhookHttpMethod());

        template.TemplateJsonConfig = "{\"MessageFormat\":1}";
        Assert.Empty(await template.GetWebhookDataAsync(variables)); // no class name
        // Once the trigger type and class name are set, the data becomes a single "text" entry
        // built from the customer.
        template.AssociatedWorkflowStageExecutionTriggerType = WorkflowExecutionTriggerType.OnAdd;
        template.AssociatedWorkflowSystemDefinitionFullClassName = typeof(Customer).FullName;
        // MessageFormat 1 gives text with the customer's name and a console link to customer 3.
        var chat = await template.GetWebhookDataAsync(variables);
        Assert.Contains("Acme", (string)chat["text"]);
        Assert.Contains("<https://console.shopdesk.example/ucp/customer/3|", (string)chat["text"]);
        template.AssociatedWorkflowStageExecutionTriggerType = WorkflowExecutionTriggerType.PostUpdate;
        template.TemplateJsonConfig = "{\"MessageFormat\":0}";
        // MessageFormat 0 with a PostUpdate trigger gives a line stating that customer 3 was
        // updated, linked to the portal.
        var slack = (string)(await template.GetWebhookDataAsync(variables))["text"];
        Assert.Contains("Customer *3* updated", slack);
        Assert.Contains("<https://portal.shop-admin.example/ucp/customer/3|", slack);
    }

    [Fact]
    public async Task PromotionAndSpamReportHelpersGiveTheirTemplateVariables()
    {
        var account = await EntityStore.InsertAsync(new TorroZoAccount { Name = "Shop", Status = EntityStatus.Active });
        var promotion = await EntityStore.InsertAsync(new Promotion { AccountId = account.Id, Name = "Spring", DiscountType = DiscountType.Percentage });
        const WorkflowExecutionTriggerType trigger = WorkflowExecutionTriggerType.OnAdd;
        // For an add trigger the helper loads the promotion and its account under "Promotion" and
        // "account".
        var input = new PromotionMessageHelper(trigger, account.Id, systemEntityRecordId: promotion.Id).InjectParams().GenerateInput();
        Assert.Equal(("Spring", "Shop"), (((Promotion)input["Promotion"].Data).Name, ((TorroZoAccount)input["account"].Data).Name));
        // An id one past the inserted promotion makes GenerateInput throw
        // TorroZoSecurityException.
        Assert.Throws<TorroZoSecurityException>(() => new PromotionMessageHelper(trigger, account.Id, systemEntityRecordId: promotion.Id + 1).InjectParams().GenerateInput());
        // Liquid names Promotion.name and Promotion.discount_type render the Name and DiscountType
        // members.
        var document = new TorroZoMessageTemplate { Id = 1, MessageType = TorroZoMessageType.PrintableDocument, IsDocument = true, MessageContent = "{{ Promotion.name }} {{ Promotion.discount_type }}" };
        // saveMessage: false returns the rendered message without storing it.
        Assert.Equal("Spring Percentage", Assert.Single(await MessageManager.SendMessageFromTemplateAsync(input, account.Id, associatedTemplate: document, saveMessage: false)).Content);

        var report = new OEMailSpamReportTemplateHelper(trigger, account.Id, systemEntityRecordId: 1).GenerateInput();
        Assert.Equal(account.Id, ((TorroZoAccount)report["account"].Data).Id);
    }
}
