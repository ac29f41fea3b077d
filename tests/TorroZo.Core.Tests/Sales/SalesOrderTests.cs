/*
 * Drives order creation through payment, stored records, queued messages, reports and invoice
 * documents. NewOrderAsync builds an unsaved order of 20 plus 4 tax on a new account, with an
 * active payment solution of the given type. CreateSalesOrderAsync then charges it through cash,
 * Stripe or PayPal. The payment stubs are set before each call to steer the outcome.
 * TestHost.QueuedAsync looks for queued messages that contain given JSON fragments.
 */
using System.Text;
using TorroZo.Common.Addresses;
using TorroZo.Common.Customers;
using TorroZo.Common.Directory;
using TorroZo.Common.Payments;
using TorroZo.Common.Payments.Cash;
using TorroZo.Common.Payments.Stripe;
using TorroZo.Common.Sales;
using TorroZo.Common.Users;
using TorroZo.Common.Workflows;
using TorroZo.Common.Messaging;
using TorroZo.Common.Storage;
using TorroZo.Core.Messaging;
using TorroZo.Core.Payments;
using TorroZo.Core.Storage;
using TorroZo.Core.Sales;
using TorroZo.Core.Sales.MessageTemplates;
using TorroZo.Core.Currencies;
using TorroZo.Data;
using TorroZo.Extensions;
using TorroZo.Common.Payments.Paypal;
using TorroZo.Stubs.PayPal;
using TorroZo.Stubs.Stripe;

namespace TorroZo.Core.Tests.Sales;

public class SalesOrderTests
{
    /// <summary>
    /// Gives the order GBP from the global currencies and stores the payment solution with its
    /// config serialized as JSON, an empty object when none is given. Without a customer name,
    /// CustomerId stays 0.
    /// </summary>
    internal static async Task<SalesOrder> NewOrderAsync(PaymentSolutionType type, object config = null, string customer = null)
    {
        var account = TestHost.NewId();
        var customerId = customer == null ? 0 : (await EntityStore.InsertAsync(new Customer { OwnerAccountId = account, Name = customer })).Id;
        var currency = (await CurrencyManager.GetTorroZoGlobalCurrenciesAsync()).First(c => c.ThreeLetterCode == "GBP");
        var solution = await EntityStore.InsertAsync(new PaymentSolution { AccountId = account, SolutionType = type,
            SolutionSettingJson = (config ?? new { }).JsonSerialize(), Status = EntityStatus.Active });
        return new SalesOrder { AccountId = account, CurrencyId = currency.Id, PaymentSolutionId = solution.Id, CustomerId = customerId,
            OrderTotalExclTax = 20, OrderTotalTax = 4, OrderItems = [new SalesOrderItem { ProductId = 1, Quantity = 2, UnitPriceExclTax = 10 }] };
    }

    [Fact]
    public async Task PaidOrderWithoutShippingAddressMakesTheCustomerAndUserAndWaitsForAnAddress()
    {
        var order = await NewOrderAsync(PaymentSolutionType.Cash);
        // The customer, contact and user are made by the call, and the address passed is the only
        // address given. Cash of 30 with change of 6 leaves 24 to receive.
        var result = await SalesOrderManager.CreateSalesOrderAsync(order,
            new Customer { Name = "Ann", OwnerAccountId = order.AccountId, PrimaryEmail = "ann@example.com" },
            new Address { AddressLine1 = "1 High St" }, newContact: new Contact { FirstName = "Ann", MobileNumber = "+447700900123" },
            newUserEmail: $"ann{order.AccountId}@example.com", newUserPassword: "Secret-123!", createNewUserRequested: true,
            paymentCashData: new PaymentCashData { CashReceipt = 30, Change = 6, TotalReceivable = 24 });
        // Cash is paid at once, but the order waits because no shipping address was given.
        Assert.Equal(PaymentStatus.Paid, result.PaymentStatus);
        Assert.Equal(OrderStatus.WaitingForShippingAddress, result.OrderStatus);
        Assert.True(result.NewUserId > 0 && result.CustomerContactId > 0 && result.PaymentTransactionId > 0);
        var stored = await SalesOrderManager.GetSalesOrderAsync(result.OrderId, true, true);
        // The address passed is stored as the billing address.
        Assert.Equal("1 High St", stored.BillingAddress.AddressLine1);
        Assert.Equal(result.CustomerId, stored.CustomerId);
        // The transaction records 20 + 4 = 24, the receivable, not the 30 handed over.
        Assert.Equal(24, (await PaymentTransactionManager.GetTransactionAsync(result.PaymentTransactionId)).Amount);
        Assert.True(await TestHost.QueuedAsync("PrimarySystemMessage", $"\"TargetSalesOrderId\":{result.OrderId}"));
        // Each stock queue should get a message holding the order id; the trailing comma stops an
        // id such as 12 from matching 123.
        foreach (var queue in new[] { "WarehouseProductStockSalesActionHandler", "WarehouseProductStockQuickViewUpdateHandler", "WarehouseProductStockUpdateHandler" })
            Assert.True(await TestHost.QueuedAsync(queue, $"\"Id\":{result.OrderId},"));
    }

    [Fact]
    public async Task StripeOrderSavesTheMethodAsMainAndTheNextOrderReusesItsStripeCustomer()
    {
        var order = await NewOrderAsync(PaymentSolutionType.Stripe, new StripeConfigData { TestSecretKey = "sk", TestPublishableKey = "pk" });
        var customer = await EntityStore.InsertAsync(new Customer { OwnerAccountId = order.AccountId, Name = "Bob", PrimaryEmail = "bob@example.com" });
        order.CustomerId = customer.Id;
        // The Stripe stub asks for further action, so the first payment stays pending.
        var first = await SalesOrderManager.CreateSalesOrderAsync(order, voidOrderOnPaymentFailure: true);
        Assert.Equal(PaymentStatus.Pending, first.PaymentStatus);
        Assert.True(first.PaymentTransactionResult.StripeRequiresAction);
        var method = await PaymentMethodManager.GetPaymentMethodAsync(first.PaymentMethodId);
        // The method saved from this payment is marked Main.
        Assert.Equal(EntityStatus.Main, method.Status);
        // Approval is set on the Stripe customer id stored in the saved method's settings, before
        // the next order pays.
        StripeStandIn.Approve(method.MethodSettingJson.JsonDeserialize<StripePaymentMethodSetting>().CustomerId);

        // Clearing Id lets the same object be submitted again as another order.
        order.Id = 0;
        var second = await SalesOrderManager.CreateSalesOrderAsync(order);
        // The second order is paid, through a newly saved method with its own id.
        Assert.Equal(PaymentStatus.Paid, second.PaymentStatus);
        Assert.NotEqual(first.PaymentMethodId, second.PaymentMethodId);

        (order.Id, order.PaymentSolutionId) = (0, 0);
        // With no payment solution set, the order is expected to fall back to cash and stay
        // pending, even though the receipt equals the 24 due.
        var unsolved = await SalesOrderManager.CreateSalesOrderAsync(order, paymentCashData: new PaymentCashData { CashReceipt = 24, TotalReceivable = 24 });
        Assert.Equal((PaymentSolutionType.Cash, PaymentStatus.Pending), (unsolved.PaymentSolutionType, unsolved.PaymentStatus));
    }

    [Fact]
    public async Task DeniedPaymentVoidsTheOrderOnlyWhenAsked()
    {
        // Each call makes a fresh account with a PayPal solution and a customer named Cy.
        async Task<SalesOrder> PayPalOrderAsync() => await NewOrderAsync(PaymentSolutionType.PaypalWebApi,
            new PaypalWebApiConfigData { ClientId = "c", Secret = "s" }, "Cy");
        // The denial only has to be armed before CreateSalesOrderAsync runs; the second case arms
        // it after building the order.
        PayPalStandIn.DenyNextPayment();
        var voided = await SalesOrderManager.CreateSalesOrderAsync(await PayPalOrderAsync(), voidOrderOnPaymentFailure: true);
        Assert.Equal((PaymentStatus.Failed, OrderStatus.Void), (voided.PaymentStatus, voided.OrderStatus));
        // The void is stored, not only reported.
        Assert.Equal(OrderStatus.Void, (await SalesOrderManager.GetSalesOrderAsync(voided.OrderId)).OrderStatus);

        var order = await PayPalOrderAsync();
        PayPalStandIn.DenyNextPayment();
        var kept = await SalesOrderManager.CreateSalesOrderAsync(order);
        Assert.Equal(PaymentStatus.Failed, kept.PaymentStatus);
        // Without voidOrderOnPaymentFailure, the failed payment does not void the order.
        Assert.NotEqual(OrderStatus.Void, (await SalesOrderManager.GetSalesOrderAsync(kept.OrderId)).OrderStatus);
    }

    [Fact]
    public async Task OrdersAndItemsAreReadReportedUpdatedAndArchivedWithTheirNotices()
    {
        var order = await NewOrderAsync(PaymentSolutionType.Cash, customer: "Eve");
        var id = (await SalesOrderManager.CreateSalesOrderAsync(order, triggerOrderWorkflowProcess: false)).OrderId;
        var stored = await SalesOrderManager.GetSalesOrderAsync(id);
        Assert.Equal(2, (await SalesOrderManager.GetSalesOrderItemAsync(Assert.Single(stored.OrderItems).Id)).Quantity);
        Assert.Single(await SalesOrderManager.GetSalesOrderItemsAsync(id));
        var daily = await SalesOrderManager.GetSalesPerformanceReportAsync(order.AccountId);
        // One order worth 20 + 4 = 24 falls into a single data point of the daily report.
        Assert.Equal((1, 24m, 1), (daily.OrderCount, daily.OrderValue, Assert.Single(daily.Data).OrderCount));
        // A monthly report from two months back still sums to the same 24.
        var monthly = await SalesOrderManager.GetSalesPerformanceReportAsync(order.AccountId, DateTime.UtcNow.AddMonths(-2), interval: "monthly");
        Assert.Equal(24m, monthly.Data.Sum(d => d.OrderValue));

        stored.OrderItems.Add(new SalesOrderItem { ProductId = 2, Quantity = 1, UnitPriceExclTax = 5 });
        stored.Status = EntityStatus.Archived;
        // The update keeps the added item, so the order has 2 items.
        Assert.Equal(2, (await SalesOrderManager.UpdateSalesOrderAsync(stored)).OrderItems.Count);
        // Archiving queues a message for this order whose TriggerType is the archived trigger.
        Assert.True(await TestHost.QueuedAsync("PrimarySystemMessage", $"\"TargetSalesOrderId\":{id}",
            $"\"TriggerType\":{(int)WorkflowExecutionTriggerType.OrderStatusChangedToArchived}"));
        Assert.True(await SalesOrderManager.UpdateSalesOrderStatusAsync([id], OrderStatus.Completed));
        Assert.True(await TestHost.QueuedAsync("PrimarySystemMessage", $"\"TargetSalesOrderId\":{id}"));
        // Status and OrderStatus are separate: the order is found by Status Archived, while its
        // OrderStatus is now Completed.
        var listed = Assert.Single(await SalesOrderManager.GetSalesOrdersAsync(new SalesOrderQuery { AccountId = order.AccountId, Status = EntityStatus.Archived }));
        Assert.Equal(OrderStatus.Completed, listed.OrderStatus);
        Assert.Equal(1, (await SalesOrderManager.GetSalesOrderSummaryReportAsync(order.AccountId)).OrderCountByStatus[OrderStatus.Completed]);
        // After archiving and completion, the performance report counts no orders.
        Assert.Equal(0, (await SalesOrderManager.GetSalesPerformanceReportAsync(order.AccountId)).OrderCount);
    }

    [Fact]
    public async Task InvoicePdfIsRenderedFromTheAccountTemplateStoredAndThenServedFromStorage()
    {
        var order = await NewOrderAsync(PaymentSolutionType.Cash, customer: "Hal");
        order = await SalesOrderManager.GetSalesOrderAsync((await SalesOrderManager.CreateSalesOrderAsync(order, triggerOrderWorkflowProcess: false)).OrderId);
        // The invoice path is built from the account and order ids before any PDF exists.
        Assert.Equal($"accounts/{order.AccountId}/salesorders/{order.Id}/invoice.pdf", order.DocInvoicePdfPath);
        // With no invoice template on the account, no PDF is made and null is returned.
        Assert.Null(await SalesOrderManager.GenerateSalesDocPdfAsync(order, isInvoice: true));
        // The template is linked to the invoice by SystemDefinedActionId and fills in order and
        // customer values.
        await MessageTemplateManager.CreateNewTemplateAsync(new TorroZoMessageTemplate { AccountId = order.AccountId, IsDocument = true,
            MessageType = TorroZoMessageType.PrintableDocument, SystemDefinedActionId = "msg.sales.order.invoice",
            MessageContent = "<p>Invoice {{ order.Id }} for {{ customer.Name }}</p>" });
        var pdf = await SalesOrderManager.GenerateSalesDocPdfAsync(order, isInvoice: true);
        Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf));
        // The rendered PDF is stored at DocInvoicePdfPath in AzureBlob storage, with its byte
        // count as its size.
        var file = await FileItemManager.GetFileItemByPath(order.AccountId, StorageType.AzureBlob, order.DocInvoicePdfPath);
        Assert.Equal((pdf.Length, "invoice.pdf"), ((int)file.FileSize, file.Name));
        // A later call returns the same bytes as the stored file.
        Assert.Equal(pdf, await SalesOrderManager.GenerateSalesDocPdfAsync(order, isInvoice: true));

        // InjectParams fills the helper with the order's customer, items and payment transaction,
        // looked up from the order id.
        var helper = new SalesOrderMessageHelper(WorkflowExecutionTriggerType.DirectSystemTriggerFromClient, order.AccountId,
            systemEntityRecordId: order.Id).InjectParams();
        helper.ValidateMandatoryParams();
        Assert.Equal(("Hal", 1, order.Id), (helper.TargetCustomer.Name, helper.TargetSalesOrderItems.Count, helper.TargetPaymentTransaction.SalesOrderId));
        var rendered = await MessageManager.SendMessageFromTemplateAsync(helper.GenerateInput(), order.AccountId,
            systemDefinedActionId: "msg.sales.order.invoice", saveMessage: false);
        // The placeholders are replaced by the order id and the customer name.
        Assert.Equal($"<p>Invoice {order.Id} for Hal</p>", rendered[0].Content);
    }
}
