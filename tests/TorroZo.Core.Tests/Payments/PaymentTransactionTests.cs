/*
 * Follows a cash order's payment transaction through creation, charging, listing, soft deletion
 * and standalone creation, and checks at each step which message lands on which queue. The order
 * is placed with authorisation and charging both off, so the transaction is made here from the
 * order id. The last part builds a PaymentMessageHelper for a PaymentRecordCreated trigger. It
 * calls InjectParams, then ValidateMandatoryParams, then GenerateInput, and checks that the helper
 * resolves the transaction's order, customer and items.
 */
using TorroZo.Common.Payments;
using TorroZo.Common.Payments.Cash;
using TorroZo.Common.Workflows;
using TorroZo.Core.Payments;
using TorroZo.Core.Payments.MessageTemplates;
using TorroZo.Core.Sales;
using TorroZo.Core.Tests.Sales;
using TorroZo.Data;
using TorroZo.Extensions;

namespace TorroZo.Core.Tests.Payments;

public class PaymentTransactionTests
{
    [Fact]
    public async Task OrderTransactionIsChargedListedDeletedAndItsEventsAreQueued()
    {
        var order = await SalesOrderTests.NewOrderAsync(PaymentSolutionType.Cash, customer: "Cy");
        var placed = await SalesOrderManager.CreateSalesOrderAsync(order, attemptPaymentAuthorise: false, attemptPaymentCharge: false);
        var transaction = await PaymentTransactionManager.CreatePaymentTransactionByOrderAsync(placed.OrderId);
        // A transaction made from this order starts at PaymentStatus.None with an amount of 24.
        Assert.Equal((24m, PaymentStatus.None), (transaction.Amount, transaction.PaymentStatus));
        // Creating the transaction queues a message on SystemHighP1Queue whose JSON names it as
        // TargetPaymentTransactionId.
        Assert.True(await TestHost.QueuedAsync("SystemHighP1Queue", $"\"TargetPaymentTransactionId\":{transaction.Id}"));

        // The cash result records 24 received against 24 receivable, the same as the amount,
        // before the charge is attempted.
        transaction.JsonTransactionResult = new PaymentCashData { CashReceipt = 24, TotalReceivable = 24 }.JsonSerialize();
        transaction = await PaymentTransactionManager.UpdateTransactionAsync(transaction, attemptPaymentCharge: true);
        Assert.Equal(PaymentStatus.Paid, (await PaymentTransactionManager.GetTransactionAsync(transaction.Id)).PaymentStatus);
        // Once the transaction is paid, a message naming the order as TargetSalesOrderId goes to
        // SystemP2Queue.
        Assert.True(await TestHost.QueuedAsync("SystemP2Queue", $"\"TargetSalesOrderId\":{placed.OrderId}"));

        var all = await PaymentTransactionManager.GetTransactionsAsync(0, 0, order.AccountId, salesOrderId: placed.OrderId);
        // Two transactions are found for the order at this point, and the Paid status filter below
        // narrows them to the charged one.
        Assert.Equal(2, all.Count);
        Assert.Equal(transaction.Id, Assert.Single(await PaymentTransactionManager.GetTransactionsAsync(0, 0, order.AccountId,
            paymentStatuses: [PaymentStatus.Paid])).Id);
        Assert.True(await PaymentTransactionManager.DeleteTransactionAsync(transaction.Id));
        // Deletion is soft: the record stays with Status Deleted, and the account listing on the
        // next line drops to one.
        Assert.Equal(EntityStatus.Deleted, (await PaymentTransactionManager.GetTransactionAsync(transaction.Id)).Status);
        Assert.Single(await PaymentTransactionManager.GetTransactionsAsync(0, 0, order.AccountId));
        // A transaction carrying only an account id yields null, whereas Bare also fills in
        // currency, customer and amount.
        Assert.Null(await PaymentTransactionManager.CreateNewTransactionAsync(new PaymentTransaction { AccountId = order.AccountId }));
        PaymentTransaction Bare() => new() { AccountId = order.AccountId, CurrencyId = transaction.CurrencyId, CustomerId = transaction.CustomerId, Amount = 5 };
        var recorded = await PaymentTransactionManager.CreateNewTransactionAsync(Bare());
        Assert.True(await TestHost.QueuedAsync("SystemHighP1Queue", $"\"TargetPaymentTransactionId\":{recorded.Id}"));
        var free = Bare();
        free.Amount = 0;
        // With an amount of 0 and attemptPaymentCharge set, the new transaction is stored as Paid.
        free = await PaymentTransactionManager.CreateNewTransactionAsync(free, attemptPaymentCharge: true);
        Assert.Equal(PaymentStatus.Paid, (await PaymentTransactionManager.GetTransactionAsync(free.Id)).PaymentStatus);
        var other = await EntityStore.InsertAsync(new PaymentSolution { AccountId = order.AccountId, SolutionType = PaymentSolutionType.Offline });
        // The second argument sets PaymentSolutionId on the new transaction to the Offline
        // solution inserted just above.
        Assert.Equal(other.Id, (await PaymentTransactionManager.CreatePaymentTransactionByOrderAsync(placed.OrderId, other.Id)).PaymentSolutionId);

        var helper = new PaymentMessageHelper(WorkflowExecutionTriggerType.PaymentRecordCreated, order.AccountId,
            systemEntityRecordId: transaction.Id).InjectParams();
        helper.ValidateMandatoryParams();
        var input = helper.GenerateInput();
        Assert.Equal(placed.OrderId, helper.TargetSalesOrder.Id);
        Assert.Equal("Cy", helper.TargetCustomer.Name);
        // The order's single item has quantity 2, and the helper reaches it through the
        // transaction's order.
        Assert.Equal(2, helper.TargetSalesOrderItems.Single().Quantity);
        Assert.Contains("payment", input.Keys);
    }
}
