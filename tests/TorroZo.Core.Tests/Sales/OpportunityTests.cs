/*
 * Checks the opportunity manager within one owner account: create, rename, look up, search by name
 * keyword and delete. Deletion by a list of ids is limited to the owning account.
 */
using TorroZo.Common.Sales;
using TorroZo.Core.Sales;

namespace TorroZo.Core.Tests.Sales;

public class OpportunityTests
{
    [Fact]
    public async Task OpportunitiesAreKeptListedAndDeletedWithinTheirAccount()
    {
        var accountId = TestHost.NewId();
        var deal = await OpportunitiesManager.CreateOpportunityAsync(new Opportunity { OwnerAccountId = accountId, Name = "Big deal" });
        var other = await OpportunitiesManager.CreateOpportunityAsync(new Opportunity { OwnerAccountId = accountId, Name = "Renewal" });
        deal.Name = "Bigger deal";
        Assert.Equal("Bigger deal", (await OpportunitiesManager.UpdateOpportunityAsync(deal)).Name);
        // An opportunity with no id is expected to come back as null from an update.
        Assert.Null(await OpportunitiesManager.UpdateOpportunityAsync(new Opportunity()));
        Assert.Equal("Bigger deal", (await OpportunitiesManager.GetOpportunityAsync(deal.Id)).Name);
        // The keyword big matches Bigger deal regardless of case, but not Renewal.
        Assert.Equal(deal.Id, Assert.Single(await OpportunitiesManager.GetOpportunitysAsync(
            new OpportunityQuery { OwnerAccountId = accountId, NameKeywords = "big" })).Id);

        // The same id under another account deletes nothing; the returned count is the number of
        // rows removed.
        Assert.Equal(0, await OpportunitiesManager.DeleteOpportunitysAsync(TestHost.NewId(), [deal.Id]));
        Assert.Equal(1, await OpportunitiesManager.DeleteOpportunitysAsync(accountId, [deal.Id]));
        Assert.True(await OpportunitiesManager.DeleteOpportunityAsync(other.Id));
        Assert.Empty(await OpportunitiesManager.GetOpportunitysAsync(new OpportunityQuery { OwnerAccountId = accountId }));
    }
}
