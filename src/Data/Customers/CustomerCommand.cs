/*
 * Reads and writes customers through EntityStore, which loads every stored row of a kind and
 * filters it in memory. Customer groups are EntityCategory rows whose EntityIds list holds
 * customer ids, so both group filtering and group membership go through those id lists. Creating a
 * customer stores it first so that the new Id exists before it is added to groups. Deletion only
 * sets the Deleted status, and the list and report queries leave Deleted customers out.
 */
using TorroZo.Common.Customers;
using TorroZo.Common.Customers.Reports;
using TorroZo.Common.Entities;

namespace TorroZo.Data.Customers;

public static class CustomerCommand
{
    /// <summary>The customers of the account (in any of the groups, when given).</summary>
    public static async Task<CustomerCollection> GetCustomersAsync(CustomerQuery query)
    {
        // Stays null when no group ids are given, which the filter reads as no group restriction;
        // a group id with no stored category adds nothing, so if every given group is missing the
        // set is empty and no customer matches.
        HashSet<long> inGroups = null;
        if (query.CustomerGroupIds?.Length > 0)
        {
            inGroups = new HashSet<long>();
            foreach (var groupId in query.CustomerGroupIds)
                inGroups.UnionWith((await EntityStore.GetAsync<EntityCategory>(groupId))?.EntityIds ?? []);
        }

        return (await EntityStore.ListAsync<Customer>(c => c.OwnerAccountId == query.OwnerAccountId && c.Status != EntityStatus.Deleted
                && (query.Status == null || c.Status == query.Status) && (inGroups == null || inGroups.Contains(c.Id))
                && $"{c.Name} {c.PrimaryEmail}".MatchesKeywords(query.Keywords)))
            .Page<Customer, CustomerCollection>(query.PageIndex, query.PageSize);
    }

    /// <summary>Stores the customer (created now, active unless a status is given) and adds it to the groups.</summary>
    public static async Task<Customer> CreateCustomerAsync(Customer customer, long[] customerGroupIds)
    {
        // The creation time is always set here, overwriting any value the caller supplied.
        customer.CreatedOnUtc = DateTime.UtcNow;
        if (customer.Status == EntityStatus.Undefined) customer.Status = EntityStatus.Active;
        // The insert must come first because AddToGroupsAsync needs the store-assigned Id.
        customer = await EntityStore.InsertAsync(customer);
        await AddToGroupsAsync(customer.Id, customerGroupIds);
        return customer;
    }

    /// <summary>Customer groups are entity categories listing their customers' ids.</summary>
    public static async Task AddToGroupsAsync(long customerId, long[] customerGroupIds)
    {
        // A null id array does nothing, missing groups are skipped, and a group already holding
        // the id is not rewritten, so repeated calls add no duplicates.
        foreach (var groupId in customerGroupIds ?? [])
            if (await EntityStore.GetAsync<EntityCategory>(groupId) is { } group && !group.EntityIds.Contains(customerId))
            {
                group.EntityIds.Add(customerId);
                await EntityStore.UpdateAsync(group);
            }
    }

    /// <summary>
    /// An accountId of 0 or less skips the ownership check; a customer of another account comes
    /// back as null, as if it were missing.
    /// </summary>
    public static async Task<Customer> GetCustomerAsync(long id, long accountId = 0, bool skipCache = false) =>
        await EntityStore.GetAsync<Customer>(id) is { } c && (accountId <= 0 || c.OwnerAccountId == accountId) ? c : null;

    public static async Task<Customer> UpdateCustomerAsync(Customer customer)
    {
        // Keeps the stored creation time whatever the caller sends; returns null when no customer
        // has the Id.
        var existing = await EntityStore.GetAsync<Customer>(customer.Id);
        if (existing == null) return null;
        customer.CreatedOnUtc = existing.CreatedOnUtc;
        return await EntityStore.UpdateAsync(customer);
    }

    /// <summary>Marks the customer Deleted; it can still be read.</summary>
    public static async Task<bool> DeleteCustomerAsync(long id)
    {
        var customer = await EntityStore.GetAsync<Customer>(id);
        // Returns false both for a missing customer and for one already Deleted, so a second
        // delete reports false.
        if (customer == null || customer.Status == EntityStatus.Deleted) return false;
        customer.Status = EntityStatus.Deleted;
        return await EntityStore.UpdateAsync(customer) != null;
    }

    public static async Task<CustomerSummaryReport> GetCustomerSummaryReportAsync(long accountId, DateTime? from, DateTime? to)
    {
        // TotalCustomers counts every non-deleted customer of the account; NewCustomers counts
        // those created within the inclusive range, where a null bound is open, e.g. a null from
        // with a set to counts all created up to to.
        var customers = await EntityStore.ListAsync<Customer>(c => c.OwnerAccountId == accountId && c.Status != EntityStatus.Deleted);
        return new CustomerSummaryReport
        {
            AccountId = accountId, TotalCustomers = customers.Count,
            NewCustomers = customers.Count(c => (from == null || c.CreatedOnUtc >= from) && (to == null || c.CreatedOnUtc <= to))
        };
    }
}
