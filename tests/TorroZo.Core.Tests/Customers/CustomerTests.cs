/*
 * Runs a customer through create, query, update and delete inside an account whose default sales
 * channel names a default customer group. Workflows on the update and delete triggers post to the
 * same hook that gathers staff chat notices. The number of bodies that hook has received therefore
 * shows which notices and webhooks have fired at each step.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Customers;
using TorroZo.Common.Entities;
using TorroZo.Common.Sales;
using TorroZo.Common.Workflows;
using TorroZo.Core.Customers;
using TorroZo.Core.Tests.WorkflowTests;
using TorroZo.Data;

namespace TorroZo.Core.Tests.CustomerTests;

public class CustomerTests
{
    [Fact]
    public async Task CustomersJoinTheirChannelsDefaultGroupAndFireTheirWorkflowsThroughUpdateAndDelete()
    {
        var group = await EntityStore.InsertAsync(new EntityCategory { EntityType = EntityType.Customer, Status = EntityStatus.Active });
        var other = await EntityStore.InsertAsync(new EntityCategory { EntityType = EntityType.Customer, Status = EntityStatus.Active });
        var channel = await EntityStore.InsertAsync(new SalesChannel { DefaultCustomerGroupId = group.Id, Status = EntityStatus.Active });
        var account = await EntityStore.InsertAsync(new TorroZoAccount { Name = "Shop", DefaultSalesChannelId = channel.Id, Status = EntityStatus.Active });
        using var hook = TestHost.StaffChat();
        foreach (var trigger in new[] { WorkflowExecutionTriggerType.CustomerUpdated, WorkflowExecutionTriggerType.CustomerDeleted })
            await WorkflowEngineTests.DesignAsync(account.Id, trigger, "true", hook.Url);

        // A customer with no Name is refused with null.
        Assert.Null(await CustomerManager.CreateCustomerAsync(new Customer { OwnerAccountId = account.Id }));
        // Both creates pass triggerWorkflow false. Acme also gets the extra group other, which is
        // added to the channel's default group, so it ends in two groups.
        var acme = await CustomerManager.CreateCustomerAsync(new Customer { OwnerAccountId = account.Id, Name = "Acme" }, [other.Id], triggerWorkflow: false);
        await CustomerManager.CreateCustomerAsync(new Customer { OwnerAccountId = account.Id, Name = "Beta" }, triggerWorkflow: false);
        Assert.Equal(channel.Id, acme.AssociatedSalesChannelId);
        Assert.Equal([group.Id, other.Id], (await CustomerGroupManager.GetCustomerGroupsAsync(acme.Id)).Select(g => g.Id).Order());
        Assert.Equal("Acme", Assert.Single(await CustomerManager.GetCustomersAsync(new CustomerQuery { OwnerAccountId = account.Id, CustomerGroupIds = [other.Id] })).Name);
        // A query with no owner account is expected to return nothing rather than every customer.
        Assert.Empty(await CustomerManager.GetCustomersAsync(new CustomerQuery()));

        acme.Name = "Acme Ltd";
        await CustomerManager.UpdateCustomerAsync(acme);
        Assert.Equal("Acme Ltd", (await CustomerManager.GetCustomerAsync(acme.Id)).Name);
        Assert.Equal(3, hook.Bodies.Count); // two staff chat notices, then the update workflow's webhook
        Assert.True(await CustomerManager.DeleteCustomerAsync(acme.Id));
        // The delete's webhook is waited for, since it may arrive after DeleteCustomerAsync
        // returns. Exactly four bodies then shows nothing else was sent.
        await TestHost.Until(() => hook.Bodies.Count >= 4);
        Assert.Equal(4, hook.Bodies.Count);
        // Deleting the same id again gives false.
        Assert.False(await CustomerManager.DeleteCustomerAsync(acme.Id));

        var report = await CustomerManager.GetCustomerSummaryReportAsync(account.Id, DateTime.UtcNow.AddHours(-1));
        // Acme was deleted, so only Beta is counted, both in the total and as new within the last
        // hour.
        Assert.Equal((1, 1), (report.TotalCustomers, report.NewCustomers));
    }
}
