using TorroZo.Common.Addresses;
using TorroZo.Common.Customers;
using TorroZo.Common.Directory;
using TorroZo.Common.Payments;
using TorroZo.Common.Sales;
using TorroZo.Common.Sales.Reports;
using TorroZo.Common.Shipping;
using TorroZo.Common.Users;
using TorroZo.Data.Customers;

namespace TorroZo.Data.Sales;

/// <summary>Orders are stored without their items and addresses; items are stored apart, under the order's id.</summary>
public static class SalesOrderCommand
{
    /// <summary>
    /// Stores the order, its items, the new customer and contact (when the order has no customer) and the new
    /// addresses; fills the customer's contact details, the currency code, the solution type and the total.
    /// </summary>
    public static async Task<SalesOrder> CreateSalesOrderAsync(SalesOrder order, Customer newCustomer, Contact newContact,
        Address newBillingAddress, Address newShippingAddress, bool skipStockCheck, bool skipCache)
    {
        if (order.CustomerId <= 0 && newCustomer != null)
        {
            newCustomer.OwnerAccountId = order.AccountId;
            order.CustomerId = (await CustomerCommand.CreateCustomerAsync(newCustomer, null)).Id;
        }

        var customer = await EntityStore.GetAsync<Customer>(order.CustomerId);
        if (newContact != null && newContact.Id <= 0)
        {
            (newContact.OwnerAccountId, newContact.AssociatedCustomerId, newContact.CreatedOnUtc) = (order.AccountId, order.CustomerId, DateTime.UtcNow);
            order.CustomerContactId = (await EntityStore.InsertAsync(newContact)).Id;
        }

        foreach (var (address, billing) in new[] { (newBillingAddress, true), (newShippingAddress, false) })
        {
            if (address == null || address.Id > 0) continue;
            (address.OwnerCustomerId, address.IsBillingAddress, address.IsShippingAddress) = (order.CustomerId, billing, !billing);
            var id = (await EntityStore.InsertAsync(address)).Id;
            if (billing) order.BillingAddressId = id;
            else order.ShippingAddressId = id;
        }

        var contact = await EntityStore.GetAsync<Contact>(order.CustomerContactId);
        order.CustomerEmail ??= contact?.PrimaryEmail ?? customer?.PrimaryEmail;
        order.CustomerPhoneNumber ??= customer?.OfficePhone;
        order.CustomerContactMobileNumber ??= contact?.MobileNumber;
        order.CustomerName ??= customer?.Name;
        order.CurrencyThreeLetterCode ??= (await EntityStore.GetAsync<Currency>(order.CurrencyId))?.ThreeLetterCode;
        if (await EntityStore.GetAsync<PaymentSolution>(order.PaymentSolutionId) is { } solution)
            order.PaymentSolutionType = solution.SolutionType;
        order.CreatedOnUtc = order.UpdatedOnUtc = DateTime.UtcNow;
        if (order.Status == EntityStatus.Undefined) order.Status = EntityStatus.Active;
        order.Id = 0;
        return await SaveAsync(order, EntityStore.InsertAsync);
    }

    public static Task<SalesOrder> UpdateSalesOrderAsync(SalesOrder order)
    {
        order.UpdatedOnUtc = DateTime.UtcNow;
        return SaveAsync(order, EntityStore.UpdateAsync);
    }

    /// <summary>Stores the order without items and addresses (with its document paths), then its items; items it no longer has are deleted.</summary>
    private static async Task<SalesOrder> SaveAsync(SalesOrder order, Func<SalesOrder, Task<SalesOrder>> save)
    {
        var (items, shipping, billing) = (order.OrderItems ?? new(), order.ShippingAddress, order.BillingAddress);
        order.OrderTotal = order.OrderTotalExclTax + order.OrderTotalTax;
        (order.OrderItems, order.ShippingAddress, order.BillingAddress) = (null, null, null);
        var saved = await save(order);
        if (saved != null && order.DocInvoicePdfPath == null)
        {
            string Path(string document) => OeStoragePaths.SalesOrders.SalesDocPdf(order.AccountId, order.Id, document);
            (order.DocInvoicePdfPath, order.DocOrderPdfPath, order.DocPackingSlipPdfPath) = (Path("invoice"), Path("order"), Path("packingslip"));
            await EntityStore.UpdateAsync(order);
        }
        (order.OrderItems, order.ShippingAddress, order.BillingAddress) = (items, shipping, billing);
        if (saved == null) return null;
        foreach (var item in items)
        {
            item.SalesOrderId = order.Id;
            if (item.Id <= 0 || await EntityStore.UpdateAsync(item) == null) await EntityStore.InsertAsync(item);
        }

        await EntityStore.DeleteManyAsync<SalesOrderItem>((await SalesOrderItemCommand.GetSalesOrderItemsAsync(order.Id, true))
            .Where(i => items.All(k => k.Id != i.Id)).Select(i => i.Id));
        return order;
    }

    public static async Task<SalesOrder> GetSalesOrderAsync(long id, bool returnOrderItems, bool returnAddressDetails, bool skipCache = false)
    {
        var order = await EntityStore.GetAsync<SalesOrder>(id);
        if (order == null) return null;
        order.OrderItems = returnOrderItems ? await SalesOrderItemCommand.GetSalesOrderItemsAsync(id, skipCache) : new();
        order.LatestPaymentTransactionId = (await EntityStore.ListAsync<PaymentTransaction>(t => t.SalesOrderId == id && t.Status != EntityStatus.Deleted))
            .LastOrDefault()?.Id;
        if (returnAddressDetails)
        {
            order.ShippingAddress = await EntityStore.GetAsync<Address>(order.ShippingAddressId);
            order.BillingAddress = await EntityStore.GetAsync<Address>(order.BillingAddressId);
        }

        return order;
    }

    /// <summary>The account's orders, by status and creation date when given; a page size of 0 gives all.</summary>
    public static async Task<SalesOrderCollection> GetSalesOrdersAsync(SalesOrderQuery query) =>
        (await EntityStore.ListAsync<SalesOrder>(o => o.AccountId == query.AccountId && (query.Status == null || o.Status == query.Status)
            && !(o.CreatedOnUtc < query.DateFrom || o.CreatedOnUtc > query.DateTo)))
        .Page<SalesOrder, SalesOrderCollection>(query.PageIndex, query.PageSize);

    /// <summary>Sets the statuses given (null leaves one unchanged) on each order; true when all were found.</summary>
    public static async Task<bool> UpdateSalesOrderStatusAsync(long[] ids, OrderStatus? orderStatus, EntityStatus? status)
    {
        var all = true;
        foreach (var id in ids)
        {
            var order = await EntityStore.GetAsync<SalesOrder>(id);
            if (order == null) { all = false; continue; }
            (order.OrderStatus, order.Status, order.UpdatedOnUtc) = (orderStatus ?? order.OrderStatus, status ?? order.Status, DateTime.UtcNow);
            await EntityStore.UpdateAsync(order);
        }

        return all;
    }

    public static async Task<SalesOrderSummaryReport> GetSalesOrderSummaryReportAsync(long accountId, DateTime? from, DateTime? to)
    {
        var orders = await GetSalesOrdersAsync(new SalesOrderQuery { AccountId = accountId, DateFrom = from, DateTo = to });
        return new SalesOrderSummaryReport
        {
            OrderCount = orders.Count, CustomerCount = orders.Select(o => o.CustomerId).Distinct().Count(),
            OrderValue = orders.Sum(o => o.OrderTotal),
            OrderCountByStatus = orders.GroupBy(o => o.OrderStatus).ToDictionary(g => g.Key, g => g.Count())
        };
    }

    /// <summary>
    /// The cost of the order's shipping method by its first active rate that serves the shipping country and site:
    /// a fixed rate, a share of the items subtotal, or a rate per unit, in the order's currency, taxed at the rate's tax rate.
    /// </summary>
    public static async Task<ShippingCost> CalculateShippingCost(SalesOrder order)
    {
        var countryId = order.ShippingAddress?.CountryId ?? 0;
        var rate = (await EntityStore.ListAsync<ShippingRate>(r => r.ShippingMethodId == order.ShippingMethodId && r.Status == EntityStatus.Active))
            .FirstOrDefault(r => r.ShippingRateCriteria is not { } c || (!(c.LimitedToCountryIds?.Count > 0) || c.LimitedToCountryIds.Contains(countryId))
                && c.ExcludeCountryIds?.Contains(countryId) != true
                && (!(c.LimitedToSiteIds?.Count > 0) || c.LimitedToSiteIds.Contains(order.AssociatedSiteId)));
        if (rate == null) return new ShippingCost();
        // Fixed rates are converted from the rate's currency; a percentage of the subtotal is already in the order's.
        var toOrderCurrency = rate.RateCurrencyExchangeRateToBase / (order.CurrencyRateToBaseCurrency > 0 ? order.CurrencyRateToBaseCurrency : 1);
        var amount = rate.RateCalculationType switch
        {
            ShippingRateCalculationType.FixedWithAllOrder => rate.Rate * toOrderCurrency,
            ShippingRateCalculationType.PercentageWithAllOrder or ShippingRateCalculationType.FixedPercentageOrOrder =>
                order.ItemsSubtotalExclTax * rate.Rate,
            ShippingRateCalculationType.FixedWithQuantity => order.OrderItems.Sum(i => i.Quantity) * rate.Rate * toOrderCurrency,
            _ => 0m
        };
        return new ShippingCost { TotalExclTax = amount, Tax = amount * rate.TaxRate };
    }
}
