/*
 * Data access for payment transactions. Each transaction returned by create, update, get and list
 * goes through Joined. Joined fills the currency's three-letter code and the account name from
 * their stored records, and keeps the existing values when a lookup finds nothing. Deletion only
 * sets the status to Deleted. The list hides such rows unless entityStatuses asks for them.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Directory;
using TorroZo.Common.Payments;

namespace TorroZo.Data.Payments;

public static class PaymentTransactionCommand
{
    public static async Task<PaymentTransaction> CreateNewTransactionAsync(PaymentTransaction transaction) =>
        await Joined(await EntityStore.InsertAsync(transaction));

    public static async Task<PaymentTransaction> UpdateTransactionAsync(PaymentTransaction transaction) =>
        await Joined(await EntityStore.UpdateAsync(transaction));

    /// <summary>A deleted transaction is still returned (deletes are soft).</summary>
    public static async Task<PaymentTransaction> GetTransactionAsync(long transactionId, bool skipCache) =>
        await Joined(await EntityStore.GetAsync<PaymentTransaction>(transactionId));

    public static async Task<bool> DeleteTransactionAsync(long transactionId)
    {
        var transaction = await EntityStore.GetAsync<PaymentTransaction>(transactionId);
        // An unknown id and one already Deleted both return false, so deleting the same id twice
        // reports false the second time.
        if (transaction == null || transaction.Status == EntityStatus.Deleted) return false;
        transaction.Status = EntityStatus.Deleted;
        // The deletion is saved as an ordinary update, so the timestamp is stamped here.
        transaction.UpdatedOnUtc = DateTime.UtcNow;
        return await EntityStore.UpdateAsync(transaction) != null;
    }

    /// <summary>
    /// The account's transactions; a 0 or null filter means any (deleted ones only when their
    /// status is asked for). orderBy is "Property [asc|desc]", by id when empty.
    /// </summary>
    public static async Task<PaymentTransactionCollection> GetTransactionsAsync(int pageIndex, int pageSize, long accountId,
        long customerId, long salesOrderId, long paymentMethodId, long paymentSolutionId, long currencyId,
        PaymentStatus[] paymentStatuses, EntityStatus[] entityStatuses, DateTime? createdOnUtcFrom, DateTime? createdOnUtcTo,
        DateTime? updatedOnUtcFrom, DateTime? updatedOnUtcTo, string orderBy)
    {
        // A comparison with a null date bound is false, so a missing From or To excludes nothing.
        // With only createdOnUtcTo set, only rows created at or before it remain. A null
        // entityStatuses hides Deleted rows. An empty entityStatuses or paymentStatuses array
        // matches no row.
        IEnumerable<PaymentTransaction> rows = await EntityStore.ListAsync<PaymentTransaction>(t => t.AccountId == accountId
            && (customerId <= 0 || t.CustomerId == customerId) && (salesOrderId <= 0 || t.SalesOrderId == salesOrderId)
            && (paymentMethodId <= 0 || t.PaymentMethodId == paymentMethodId)
            && (paymentSolutionId <= 0 || t.PaymentSolutionId == paymentSolutionId) && (currencyId <= 0 || t.CurrencyId == currencyId)
            && (paymentStatuses == null || paymentStatuses.Contains(t.PaymentStatus))
            && (entityStatuses?.Contains(t.Status) ?? t.Status != EntityStatus.Deleted)
            && !(t.CreatedOnUtc < createdOnUtcFrom || t.CreatedOnUtc > createdOnUtcTo
                 || t.UpdatedOnUtc < updatedOnUtcFrom || t.UpdatedOnUtc > updatedOnUtcTo));
        // "CreatedOnUtc desc" splits into ["CreatedOnUtc", "desc"]. The first word is looked up by
        // reflection as a case-sensitive property name. An empty string or an unknown name leaves
        // the store's order.
        var order = (orderBy ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var property = order.Length > 0 ? typeof(PaymentTransaction).GetProperty(order[0]) : null;
        if (property != null)
            rows = order.Length > 1 && order[1].Equals("desc", StringComparison.OrdinalIgnoreCase)
                ? rows.OrderByDescending(property.GetValue) : rows.OrderBy(property.GetValue);
        // Sorting runs before paging, so each page follows the chosen order across all matches.
        var page = rows.Page<PaymentTransaction, PaymentTransactionCollection>(pageIndex, pageSize);
        // Joined edits each item in place, so the page's items are updated without taking its
        // return value.
        foreach (var transaction in page) await Joined(transaction);
        return page;
    }

    /// <summary>Fills the currency code and account name the gateways need.</summary>
    private static async Task<PaymentTransaction> Joined(PaymentTransaction transaction)
    {
        if (transaction == null) return null;
        // Two store reads per transaction; a missing currency or account keeps the value already
        // on the transaction.
        transaction.CurrencyThreeLetterCode = (await EntityStore.GetAsync<Currency>(transaction.CurrencyId))?.ThreeLetterCode
                                              ?? transaction.CurrencyThreeLetterCode;
        transaction.AccountName = (await EntityStore.GetAsync<TorroZoAccount>(transaction.AccountId))?.Name ?? transaction.AccountName;
        return transaction;
    }
}
