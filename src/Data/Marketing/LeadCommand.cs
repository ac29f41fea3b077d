/*
 * Stores leads and targets and converts them along the chain target, lead, then customer and
 * contact. Converting targets inserts one lead in the first target's account, optionally with an
 * opportunity of the same name, and links each target of that account to the lead. Converting a
 * lead fills in a sales channel and a customer group when needed, creates the customer through
 * CustomerCommand, then the contact linked to it, and records both on the lead. Bulk deletes and
 * assignment are bounded by the owner account.
 */
using TorroZo.Common.Customers;
using TorroZo.Common.Marketing;
using TorroZo.Common.Sales;
using TorroZo.Common.Users;
using TorroZo.Data.Accounts;
using TorroZo.Data.Customers;
using TorroZo.Data.Sales;

namespace TorroZo.Data.Marketing;

public static class LeadCommand
{
    public static Task<Lead> CreateNewLeadAsync(Lead lead) => EntityStore.InsertAsync(lead);

    public static Task<Lead> UpdateLeadAsync(Lead lead) => EntityStore.UpdateAsync(lead);

    public static Task<Lead> GetLeadAsync(long leadId) => EntityStore.GetAsync<Lead>(leadId);

    public static Task<bool> DeleteLeadAsync(long leadId) => EntityStore.DeleteAsync<Lead>(leadId);

    /// <summary>
    /// The predicate limits the deletion to leads of the given owner account.
    /// </summary>
    public static Task<int> DeleteLeadsAsync(long ownerAccountId, long[] leadIds) =>
        EntityStore.DeleteManyAsync<Lead>(leadIds, l => l.OwnerAccountId == ownerAccountId);

    public static async Task<LeadCollection> GetLeadsAsync(LeadQuery query) =>
        (await EntityStore.ListAsync<Lead>(l => l.OwnerAccountId == query.OwnerAccountId && l.Name.MatchesKeywords(query.NameKeywords)))
        .Page<Lead, LeadCollection>(query.PageIndex, query.PageSize);

    /// <summary>
    /// True when ChangeAsync returns the changed lead.
    /// </summary>
    public static async Task<bool> UpdateLeadPhotoAsync(long leadId, long photoFileItemId) =>
        await EntityStore.ChangeAsync<Lead>(leadId, l => l.PhotoFileItemId = photoFileItemId) != null;

    /// <summary>Creates the customer (in its channel's default group, as CustomerManager does) and its contact in the lead's account, and marks the lead converted.</summary>
    public static async Task<bool> ConvertCustomer(long leadId, long userId, Customer customer, Contact contact)
    {
        var lead = await GetLeadAsync(leadId);
        if (lead == null || customer == null || contact == null) return false;
        // The customer and the contact both take the lead's account, overwriting the caller's
        // values.
        customer.OwnerAccountId = contact.OwnerAccountId = lead.OwnerAccountId;
        // A channel of 0 or less falls back to the account's default, and a missing account gives
        // 0.
        if (customer.AssociatedSalesChannelId <= 0)
            customer.AssociatedSalesChannelId = (await AccountCommand.GetAccountAsync(lead.OwnerAccountId))?.DefaultSalesChannelId ?? 0;
        // A group id of 0 passes null instead of a one-element list.
        var groupId = (await SalesChannelCommand.GetSalesChannelAsync(customer.AssociatedSalesChannelId))?.DefaultCustomerGroupId ?? 0;
        customer = await CustomerCommand.CreateCustomerAsync(customer, groupId > 0 ? [groupId] : null);
        // The contact is inserted after the customer so that it can carry the customer's id.
        contact.AssociatedCustomerId = customer.Id;
        contact = await EntityStore.InsertAsync(contact);
        // The customer and contact are already stored at this point; the result reflects only this
        // final update of the lead.
        lead.ConvertedCustomerId = customer.Id;
        lead.ConvertedContactId = contact.Id;
        lead.ConvertedByUserId = userId;
        return await UpdateLeadAsync(lead) != null;
    }
}

public static class TargetCommand
{
    public static Task<Target> GetTargetAsync(long id) => EntityStore.GetAsync<Target>(id);

    public static Task<Target> CreateTargetAsync(Target target) => EntityStore.InsertAsync(target);

    public static Task<Target> UpdateTargetAsync(Target target) => EntityStore.UpdateAsync(target);

    public static Task<bool> DeleteTargetAsync(long targetId) => EntityStore.DeleteAsync<Target>(targetId);

    public static Task<int> DeleteTargetsAsync(long ownerAccountId, long[] targetIds) =>
        EntityStore.DeleteManyAsync<Target>(targetIds, t => t.OwnerAccountId == ownerAccountId);

    public static async Task<TargetCollection> GetTargetsAsync(TargetQuery query) =>
        (await EntityStore.ListAsync<Target>(t => t.OwnerAccountId == query.OwnerAccountId
            && (query.AssignedToUserId <= 0 || t.AssignedToUserId == query.AssignedToUserId) && t.Name.MatchesKeywords(query.NameKeywords)))
        .Page<Target, TargetCollection>(query.PageIndex, query.PageSize);

    public static async Task<bool> UpdateTargetPhotoAsync(long targetId, long photoFileItemId) =>
        await EntityStore.ChangeAsync<Target>(targetId, t => t.PhotoFileItemId = photoFileItemId) != null;

    /// <summary>Assigns the owner's targets among the ids to the user; returns how many.</summary>
    public static async Task<int> AssignedToUser(long ownerAccountId, long userId, long[] targetIds)
    {
        var count = 0;
        // Ids that are not found or belong to another account are skipped. The count includes only
        // updates that returned a target.
        foreach (var target in await EntityStore.ListAsync<Target>(t => t.OwnerAccountId == ownerAccountId && targetIds.Contains(t.Id)))
        {
            target.AssignedToUserId = userId;
            if (await UpdateTargetAsync(target) != null) count++;
        }

        return count;
    }

    /// <summary>
    /// Creates the lead in the targets' account (with an opportunity of its name when asked) and
    /// marks each target converted to it; returns how many.
    /// </summary>
    public static async Task<int> ConvertLead(long[] ids, Lead model, bool createOpportunity)
    {
        // This lookup has no account filter, so targets from several accounts are all read.
        var targets = await EntityStore.ListAsync<Target>(t => ids.Contains(t.Id));
        if (targets.Count == 0 || model == null) return 0;
        // The lead goes to the account of the first target listed.
        model.OwnerAccountId = targets[0].OwnerAccountId;
        var lead = await EntityStore.InsertAsync(model);
        if (createOpportunity)
            await OpportunitiesCommand.CreateOpportunityAsync(new Opportunity { OwnerAccountId = lead.OwnerAccountId, Name = lead.Name, Status = EntityStatus.Active });
        var count = 0;
        // Targets of other accounts are skipped, so the count can be lower than the number found.
        foreach (var target in targets.Where(t => t.OwnerAccountId == lead.OwnerAccountId))
        {
            target.ConvertedLeadId = lead.Id;
            if (await UpdateTargetAsync(target) != null) count++;
        }

        return count;
    }
}
