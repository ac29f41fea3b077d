/*
 * Creates a quote, first storing a new customer and new addresses and writing their ids onto the
 * quote, then inserting the quote.
 */
using TorroZo.Common.Addresses;
using TorroZo.Common.Customers;
using TorroZo.Common.Sales;
using TorroZo.Data.Customers;

namespace TorroZo.Data.Sales;

public static class SalesQuoteCommand
{
    /// <summary>Stores the quote with its items, after the new customer (when the quote has none) and the new addresses.</summary>
    public static async Task<Quote> CreateNewQuoteAsync(Quote quote, Customer newCustomer, Address newBillingAddress, Address newShippingAddress)
    {
        // newCustomer is used only when the quote has no customer id above 0.
        if (quote.CustomerId <= 0 && newCustomer != null)
        {
            newCustomer.OwnerAccountId = quote.AccountId;
            quote.CustomerId = (await CustomerCommand.CreateCustomerAsync(newCustomer, null)).Id;
        }

        // Only unsaved addresses (Id 0 or less) are inserted; a null or stored one leaves the
        // quote's id as it is.
        if (newBillingAddress is { Id: <= 0 })
            quote.BillingAddressId = (await EntityStore.InsertAsync(newBillingAddress)).Id;
        if (newShippingAddress is { Id: <= 0 })
            quote.ShippingAddressId = (await EntityStore.InsertAsync(newShippingAddress)).Id;
        if (quote.CreatedOnUtc == default) quote.CreatedOnUtc = DateTime.UtcNow;
        return await EntityStore.InsertAsync(quote);
    }
}
