using TorroZo.Common.Customers;
using TorroZo.Common.Customers.Reports;

namespace TorroZo.Data.Customers;

public static partial class CustomerCommand
{
    public static async Task<CustomerCollection> GetCustomersAsync(CustomerQuery query) =>
        (await EntityStore.ListAsync<Customer>(c => c.OwnerAccountId == query.OwnerAccountId && c.Status != EntityStatus.Deleted
                && (query.Status == null || c.Status == query.Status)
                && (!(query.CustomerGroupIds?.Length > 0) || c.CustomerGroupIds.Any(query.CustomerGroupIds.Contains))
                && $"{c.Name} {c.PrimaryEmail}".MatchesKeywords(query.Keywords)))
        .Page<Customer, CustomerCollection>(query.PageIndex, query.PageSize);

    /// <summary>Stores the customer in the groups, created now and active unless a status is given.</summary>
    public static async Task<Customer> CreateCustomerAsync(Customer customer, long[] customerGroupIds)
    {
        customer.CustomerGroupIds = (customerGroupIds ?? []).Union(customer.CustomerGroupIds ?? []).Distinct().ToList();
        customer.CreatedOnUtc = DateTime.UtcNow;
        if (customer.Status == EntityStatus.Undefined) customer.Status = EntityStatus.Active;
        return await EntityStore.InsertAsync(customer);
    }

    public static async Task<Customer> GetCustomerAsync(long id, long accountId = 0, bool skipCache = false) =>
        await EntityStore.GetAsync<Customer>(id) is { } c && (accountId <= 0 || c.OwnerAccountId == accountId) ? c : null;

    public static async Task<Customer> UpdateCustomerAsync(Customer customer)
    {
        var existing = await EntityStore.GetAsync<Customer>(customer.Id);
        if (existing == null) return null;
        customer.CreatedOnUtc = existing.CreatedOnUtc;
        return await EntityStore.UpdateAsync(customer);
    }

    /// <summary>Marks the customer Deleted; it can still be read.</summary>
    public static async Task<bool> DeleteCustomerAsync(long id)
    {
        var customer = await EntityStore.GetAsync<Customer>(id);
        if (customer == null || customer.Status == EntityStatus.Deleted) return false;
        customer.Status = EntityStatus.Deleted;
        return await EntityStore.UpdateAsync(customer) != null;
    }

    public static async Task<CustomerSummaryReport> GetCustomerSummaryReportAsync(long accountId, DateTime? from, DateTime? to)
    {
        var customers = await EntityStore.ListAsync<Customer>(c => c.OwnerAccountId == accountId && c.Status != EntityStatus.Deleted);
        return new CustomerSummaryReport
        {
            AccountId = accountId, TotalCustomers = customers.Count,
            NewCustomers = customers.Count(c => (from == null || c.CreatedOnUtc >= from) && (to == null || c.CreatedOnUtc <= to))
        };
    }
}
