using TorroZo.Common.Accounts;
using TorroZo.Common.Customers;
using TorroZo.Common.Entities;
using TorroZo.Common.Marketing;
using TorroZo.Common.Sales;
using TorroZo.Common.Users;
using TorroZo.Core.Marketing;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Marketing;

public class MarketingTests
{
    [Fact]
    public async Task CampaignsEnrolAllOrNothingAndDisenrol()
    {
        var accountId = TestHost.NewId();
        var campaign = await CampaignManager.CreateNewCampaignAsync(new Campaign { AccountId = accountId, Name = "Spring" });
        var lead = await LeadManager.CreateLeadAsync(new Lead { OwnerAccountId = accountId, Name = "Lead" });
        var contact = await EntityStore.InsertAsync(new Contact { OwnerAccountId = accountId });

        // Enrolment is all or nothing. One unknown lead id (long.MaxValue) fails the whole call,
        // only that id is reported, and the valid lead is not enrolled either.
        var refused = await CampaignManager.EnrollAsync(campaign.Id, contactIds: [contact.Id], leadIds: [lead.Id, long.MaxValue]);
        Assert.False(refused.Succeeded);
        Assert.Equal([long.MaxValue], refused.FailedIds);
        Assert.Empty((await CampaignManager.GetCampaignAsync(campaign.Id)).LeadIds);

        // AffectedCount counts contacts and leads together: 1 contact + 1 lead = 2.
        Assert.Equal(2, (await CampaignManager.EnrollAsync(campaign.Id, contactIds: [contact.Id], leadIds: [lead.Id])).AffectedCount);
        Assert.True((await CampaignManager.DisenrollAsync(campaign.Id, leadIds: [lead.Id])).Succeeded);
        var stored = await CampaignManager.GetCampaignAsync(campaign.Id);
        Assert.Equal([contact.Id], stored.ContactIds);
        Assert.Empty(stored.LeadIds);

        stored.Name = "Summer";
        Assert.Equal("Summer", (await CampaignManager.UpdateCampaignAsync(stored)).Name);
        Assert.Equal(campaign.Id, Assert.Single(await CampaignManager.GetCampaignsAsync(new CampaignQuery { AccountId = accountId })).Id);
        Assert.Equal(1, await CampaignManager.DeleteCampaignsAsync(accountId, [campaign.Id]));
        // The bulk delete already removed the campaign, so the single delete finds nothing and
        // returns false.
        Assert.False(await CampaignManager.DeleteCampaignAsync(campaign.Id));
    }

    [Fact]
    public async Task CampaignTypesSeedTheDefaultsOnlyForAnUnfilteredRole()
    {
        var accountId = TestHost.NewId();
        // A query filtered by UserRoleId seeds no defaults. Only the unfiltered query seeds them,
        // and repeating it must not seed a second set, so the count stays the same.
        Assert.Empty(await CampaignTypeManager.GetCampaignTypesAsync(new CampaignTypeQuery { AccountId = accountId, UserRoleId = 3 }));
        var types = await CampaignTypeManager.GetCampaignTypesAsync(new CampaignTypeQuery { AccountId = accountId });
        Assert.Contains(types, t => t.Name == "Email");
        Assert.Equal(types.Count, (await CampaignTypeManager.GetCampaignTypesAsync(new CampaignTypeQuery { AccountId = accountId })).Count);

        types[0].Name = "Mailing";
        Assert.Equal("Mailing", (await CampaignTypeManager.UpdateCampaignType(types[0])).Name);
        Assert.Equal("Mailing", (await CampaignTypeManager.GetCampaignTypeAsync(types[0].Id)).Name);
        Assert.True(await CampaignTypeManager.DeleteCampaignTypes(types.Select(t => t.Id)));
        // Deleting an empty id list returns false.
        Assert.False(await CampaignTypeManager.DeleteCampaignTypes([]));
    }

    [Fact]
    public async Task LeadIsUpdatedAndConvertedToACustomerWithContact()
    {
        // The account needs a default sales channel with a default customer group, because the
        // converted customer is expected to land in that group.
        var group = await EntityStore.InsertAsync(new EntityCategory { EntityType = EntityType.Customer, Status = EntityStatus.Active });
        var channel = await EntityStore.InsertAsync(new SalesChannel { DefaultCustomerGroupId = group.Id, Status = EntityStatus.Active });
        var accountId = (await EntityStore.InsertAsync(new TorroZoAccount { Name = "Leads", DefaultSalesChannelId = channel.Id })).Id;
        // A lead without a name is refused with null.
        Assert.Null(await LeadManager.CreateLeadAsync(new Lead { OwnerAccountId = accountId }));
        var lead = await LeadManager.CreateLeadAsync(new Lead { OwnerAccountId = accountId, Name = "Big deal" });
        lead.Name = "Bigger deal";
        Assert.Equal("Bigger deal", (await LeadManager.UpdateLeadAsync(lead)).Name);
        Assert.True(await LeadManager.UpdateLeadPhotoAsync(lead.Id, 77));
        Assert.Equal(lead.Id, Assert.Single(await LeadManager.GetLeadsAsync(new LeadQuery { OwnerAccountId = accountId, NameKeywords = "bigger" })).Id);

        // Conversion must keep the lead's photo and link the new contact to the new customer.
        Assert.True(await LeadManager.ConvertCustomer(lead.Id, 5, new Customer { Name = "Big Co" }, new Contact { FirstName = "Ann" }));
        var converted = await LeadManager.GetLeadAsync(lead.Id);
        Assert.Equal(77, converted.PhotoFileItemId);
        var contact = await TorroZo.Core.Users.ContactManager.GetContactAsync(converted.ConvertedContactId);
        Assert.Equal(converted.ConvertedCustomerId, contact.AssociatedCustomerId);
        Assert.Equal(converted.ConvertedCustomerId, Assert.Single(await TorroZo.Core.Customers.CustomerManager.GetCustomersAsync(new CustomerQuery
            { OwnerAccountId = accountId, Status = EntityStatus.Active, CustomerGroupIds = [group.Id] })).Id);

        Assert.Equal(1, await LeadManager.DeleteLeadsAsync(accountId, [lead.Id]));
        Assert.False(await LeadManager.DeleteLeadAsync(lead.Id));
    }

    [Fact]
    public async Task TargetsAreAssignedAndConvertedToOneLead()
    {
        var accountId = TestHost.NewId();
        var first = await TargetManager.CreateTargetAsync(new Target { OwnerAccountId = accountId, Name = "One" });
        var second = await TargetManager.CreateTargetAsync(new Target { OwnerAccountId = accountId, Name = "Two" });
        first.Name = "First";
        Assert.Equal("First", (await TargetManager.UpdateTargetAsync(first)).Name);
        Assert.True(await TargetManager.UpdateTargetPhotoAsync(second.Id, 9));

        Assert.Equal(2, await TargetManager.AssignedToUser(accountId, 42, [first.Id, second.Id]));
        Assert.Equal(2, (await TargetManager.GetTargetsAsync(new TargetQuery { OwnerAccountId = accountId, AssignedToUserId = 42 })).Count);
        // Assigning from a different account touches no targets, so the count is 0.
        Assert.Equal(0, await TargetManager.AssignedToUser(TestHost.NewId(), 43, [first.Id]));

        // Two targets convert into one lead shared by both. With the flag set, a single
        // opportunity named after the lead is expected as well.
        Assert.Equal(2, await TargetManager.ConvertLead([first.Id, second.Id], new Lead { Name = "From targets" }, true));
        Assert.Equal("From targets", Assert.Single(await TorroZo.Core.Sales.OpportunitiesManager.GetOpportunitysAsync(new() { OwnerAccountId = accountId })).Name);
        var leadId = (await TargetManager.GetTargetAsync(first.Id)).ConvertedLeadId;
        Assert.Equal(leadId, (await TargetManager.GetTargetAsync(second.Id)).ConvertedLeadId);
        Assert.Equal(accountId, (await LeadManager.GetLeadAsync(leadId)).OwnerAccountId);

        Assert.True(await TargetManager.DeleteTargetAsync(first.Id));
        // The first target was already deleted, so the bulk delete counts only the second: 1.
        Assert.Equal(1, await TargetManager.DeleteTargetsAsync(accountId, [first.Id, second.Id]));
    }
}
