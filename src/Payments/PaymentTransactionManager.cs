/*
 * Creates, updates, deletes and lists payment transactions, optionally running an authorise or
 * charge through PaymentManager and queuing a workflow job for each change. Create and update
 * share one path. It stores the record, then picks a payment solution from the payment method, a
 * passed solution or the transaction's own solution id. It marks zero amounts as paid and sends
 * any other unsettled transaction to the gateway. Each gateway result is stored by a nested
 * UpdateTransactionAsync call with both attempt flags off, so that call never charges again.
 * Updates linked to a sales order also queue a sales-order job, and
 * CreatePaymentTransactionByOrderAsync builds a transaction from an order and runs it through this
 * path.
 */
using TorroZo.Common.Payments;
using TorroZo.Common.Sales;
using TorroZo.Common.Workflows;
using TorroZo.Core.Payments.MessageTemplates;
using TorroZo.Core.Sales;
using TorroZo.Core.Sales.MessageTemplates;
using TorroZo.Data.Payments;

namespace TorroZo.Core.Payments;

public static class PaymentTransactionManager
{
    /// <summary>
    /// Returns null unless the transaction has positive account, currency and customer ids.
    /// Otherwise it returns the stored record, replaced by the later updates when they run, or null
    /// if the store fails.
    /// </summary>
    public static async Task<PaymentTransaction> CreateNewTransactionAsync(PaymentTransaction paymentTransaction,
                                                                           bool attemptPaymentAuthorise = false,
                                                                           bool attemptPaymentCharge = false,
                                                                           PaymentSolution paymentSolution = null,
                                                                           PaymentMethod paymentMethod = null,
                                                                           string paymentReturnUrl = null,
                                                                           string paymentCancellationUrl = null,
                                                                           long operatedByUserId = 0L,
                                                                           bool triggerTransactionWorkflowProcess = true,
                                                                           string createdViaDomainFqdn = null)
    {
        if (paymentTransaction?.AccountId > 0L && paymentTransaction.CurrencyId > 0L &&
            paymentTransaction.CustomerId > 0L)
        {
            var transaction = await PaymentTransactionCommand.CreateNewTransactionAsync(paymentTransaction);
            // The caller's MetaData is put onto the returned record whenever it is not null, so
            // the jobs and the gateway call below see it.
            if (transaction?.Id > 0L && paymentTransaction.MetaData != null)
                transaction.MetaData = paymentTransaction.MetaData;

            // The created event is queued once the create succeeded, whether or not an authorise
            // or charge was requested.
            if (transaction?.Id > 0L && triggerTransactionWorkflowProcess)
                OeCore.Instance.QueueJob<PaymentMessageHelper>(JobQueueType.SystemHighP1Queue,
                                                               messageHelper: new PaymentMessageHelper(
                                                                                  WorkflowExecutionTriggerType
                                                                                     .PaymentRecordCreated,
                                                                                  transaction.AccountId,
                                                                                  operatorUserId: operatedByUserId,
                                                                                  systemEntityRecordId: transaction
                                                                                     .Id)
                                                                              .InjectParams(currentPaymentTransaction: transaction));

            // Without either attempt flag, the created record is returned as stored and no
            // solution lookup is made.
            if (transaction?.Id > 0L && (attemptPaymentAuthorise || attemptPaymentCharge))
            {
                // The payment method's solution comes first, and if its lookup fails,
                // paymentSolution becomes null even when one was passed in, so no gateway call
                // follows. A passed solution is used as it is when there is no usable method, and
                // only after that is the transaction's own PaymentSolutionId looked up.
                if (paymentMethod?.Id > 0L && paymentMethod.PaymentSolutionId > 0L)
                {
                    paymentSolution = await PaymentSolutionManager.GetPaymentSolutionAsync(paymentMethod
                                           .PaymentSolutionId);
                    if (paymentSolution?.Id > 0L)
                    {
                        // These ids go on the stored copy that the gateway is given below.
                        transaction.PaymentSolutionId = paymentMethod.PaymentSolutionId;
                        transaction.PaymentMethodId = paymentMethod.Id;
                    }
                }
                else if (paymentSolution?.Id > 0L)
                {
                }
                else if (paymentTransaction?.PaymentSolutionId > 0L)
                {
                    // Reached only when there is neither a usable method nor a passed solution.
                    paymentSolution =
                        await PaymentSolutionManager.GetPaymentSolutionAsync(paymentTransaction.PaymentSolutionId);
                }

                // A zero amount counts as paid, so no gateway call is made; the paid status is
                // stored at once, with both attempt flags off.
                if (transaction.Amount == decimal.Zero)
                {
                    // For example, a 0.00 transaction with attemptPaymentCharge true is stored and
                    // queues PaymentRecordCreated. It is then set to Paid and updated by the
                    // nested call, which has both flags off and queues PaymentRecordUpdated when
                    // the trigger is on. The gateway step is skipped because its status is Paid.
                    transaction.PaymentStatus = PaymentStatus.Paid;
                    transaction = await UpdateTransactionAsync(transaction, false, false,
                                                               triggerTransactionWorkflowProcess:
                                                               triggerTransactionWorkflowProcess);
                }

                // For instance, a 25.00 transaction with status None and a loaded solution goes to
                // the gateway, while the same transaction with status Overdue or Declined is
                // returned as stored.
                if (paymentSolution?.Id > 0L && transaction.PaymentStatus != PaymentStatus.Paid &&
                    transaction.PaymentStatus != PaymentStatus.Overdue &&
                    transaction.PaymentStatus != PaymentStatus.Declined)
                {
                    // ExecutePaymentAsync receives the requested authorise and charge flags and
                    // the return URL, cancellation URL and domain unchanged.
                    var processedTransaction = await PaymentManager.ExecutePaymentAsync(transaction,
                                                   paymentSolution,
                                                   attemptPaymentAuthorise, attemptPaymentCharge,
                                                   paymentReturnUrl, paymentCancellationUrl,
                                                   createdViaDomainFqdn);
                    // A null result, or one without a positive id, is not stored, so the method
                    // returns the record as it was before the gateway call.
                    if (processedTransaction != null && processedTransaction.Id > 0L)
                        transaction = await UpdateTransactionAsync(processedTransaction, false, false,
                                                                   triggerTransactionWorkflowProcess:
                                                                   triggerTransactionWorkflowProcess);
                }
            }

            // The returned record is the latest stored copy; the zero-amount update or the
            // post-gateway update replaces the created one when either runs.
            return transaction;
        }

        // Also returned for a null argument, because the lifted comparison above is then false.
        return null;
    }

    /// <summary>
    /// Checks the same ids as creation plus a positive Id. It stores the record first, then runs
    /// any requested payment, and queues the update jobs last so they carry the final state.
    /// </summary>
    public static async Task<PaymentTransaction> UpdateTransactionAsync(PaymentTransaction paymentTransaction,
                                                                        bool attemptPaymentAuthorise = false,
                                                                        bool attemptPaymentCharge = false,
                                                                        PaymentSolution paymentSolution = null,
                                                                        PaymentMethod paymentMethod = null,
                                                                        string paymentReturnUrl = null,
                                                                        string paymentCancellationUrl = null,
                                                                        long operatedByUserId = 0L,
                                                                        bool triggerTransactionWorkflowProcess = true,
                                                                        string createdViaDomainFqdn = null)
    {
        if (paymentTransaction?.Id > 0L && paymentTransaction.AccountId > 0L && paymentTransaction.CurrencyId > 0L &&
            paymentTransaction.CustomerId > 0L)
        {
            // From here on the code works on the stored result, not the argument. If the store
            // fails, the null transaction skips every later step and is returned.
            var transaction = await PaymentTransactionCommand.UpdateTransactionAsync(paymentTransaction);
            if (transaction?.Id > 0L && paymentTransaction.MetaData != null)
                transaction.MetaData = paymentTransaction.MetaData;

            if (transaction?.Id > 0L && (attemptPaymentAuthorise || attemptPaymentCharge))
            {
                // The solution is chosen in the same order as on creation: the method's solution,
                // then a passed solution, then the transaction's PaymentSolutionId.
                if (paymentMethod?.Id > 0L && paymentMethod.PaymentSolutionId > 0L)
                {
                    paymentSolution =
                        await PaymentSolutionManager.GetPaymentSolutionAsync(paymentMethod.PaymentSolutionId);
                    if (paymentSolution?.Id > 0L)
                    {
                        transaction.PaymentSolutionId = paymentMethod.PaymentSolutionId;
                        transaction.PaymentMethodId = paymentMethod.Id;
                    }
                }
                else if (paymentSolution?.Id > 0L)
                {
                }
                else if (paymentTransaction?.PaymentSolutionId > 0L)
                {
                    paymentSolution =
                        await PaymentSolutionManager.GetPaymentSolutionAsync(paymentTransaction.PaymentSolutionId);
                }

                // A zero amount is marked paid, stored and kept away from the gateway, as on creation.
                if (transaction.Amount == decimal.Zero)
                {
                    transaction.PaymentStatus = PaymentStatus.Paid;
                    // Unlike creation, the paid status is stored directly through the command, so
                    // no nested call and no extra jobs occur here. The jobs at the end still
                    // report the paid state.
                    transaction = await PaymentTransactionCommand.UpdateTransactionAsync(transaction);
                }

                if (paymentSolution?.Id > 0L && transaction.PaymentStatus != PaymentStatus.Paid &&
                    transaction.PaymentStatus != PaymentStatus.Overdue &&
                    transaction.PaymentStatus != PaymentStatus.Declined)
                {
                    var processedTransaction = await PaymentManager.ExecutePaymentAsync(transaction,
                                                   paymentSolution,
                                                   attemptPaymentAuthorise, attemptPaymentCharge,
                                                   paymentReturnUrl, paymentCancellationUrl,
                                                   createdViaDomainFqdn);
                    // The nested call runs with both flags off, so it stores the gateway's result
                    // without another payment attempt. With the trigger on, it queues its own
                    // update jobs before the ones below.
                    if (processedTransaction != null && processedTransaction.Id > 0L)
                        transaction = await UpdateTransactionAsync(processedTransaction, false, false,
                                                                   triggerTransactionWorkflowProcess:
                                                                   triggerTransactionWorkflowProcess);
                }
            }

            // Update events are queued whether or not a payment was attempted, as on creation.
            if (transaction?.Id > 0L && triggerTransactionWorkflowProcess)
            {
                // The job carries the transaction as it stands after any payment step.
                OeCore.Instance.QueueJob<PaymentMessageHelper>(JobQueueType.SystemHighP1Queue,
                                                               messageHelper: new PaymentMessageHelper(
                                                                                  WorkflowExecutionTriggerType
                                                                                     .PaymentRecordUpdated,
                                                                                  transaction.AccountId,
                                                                                  operatorUserId: operatedByUserId,
                                                                                  systemEntityRecordId: transaction.Id)
                                                                              .InjectParams(currentPaymentTransaction: transaction));

                // A sales-order job is queued on SystemP2Queue only when the order loads and its
                // id matches SalesOrderId; it carries the order and its items.
                if (transaction.SalesOrderId > 0L)
                {
                    var order = await SalesOrderManager.GetSalesOrderAsync(transaction.SalesOrderId, true, true, false);
                    if (order?.Id == transaction.SalesOrderId)
                        OeCore.Instance.QueueJob<SalesOrderMessageHelper>(JobQueueType.SystemP2Queue,
                                                                          messageHelper: new SalesOrderMessageHelper(
                                                                                             WorkflowExecutionTriggerType
                                                                                                .PaymentRecordUpdated,
                                                                                             order
                                                                                                .AccountId,
                                                                                             operatorUserId:
                                                                                             operatedByUserId,
                                                                                             salesChannelId: order
                                                                                                .SalesChannelId,
                                                                                             systemEntityRecordId: order
                                                                                                .Id)
                                                                                        .InjectParams(order: order,
                                                                                                      orderItems: order
                                                                                                         .OrderItems));
                }
            }

            return transaction;
        }

        return null;
    }

    /// <summary>
    /// An id that is not positive returns a null result without a query.
    /// </summary>
    public static Task<PaymentTransaction> GetTransactionAsync(long transactionId)
    {
        if (transactionId <= 0L)
            return Task.FromResult<PaymentTransaction>(null);
        return PaymentTransactionCommand.GetTransactionAsync(transactionId, false);
    }

    /// <summary>
    /// Returns true as soon as the delete succeeds. The job for the deleted event is arranged in
    /// the background and is not awaited.
    /// </summary>
    public static async Task<bool> DeleteTransactionAsync(long transactionId, long operatedByUserId = 0L)
    {
        if (transactionId > 0L)
            if (await PaymentTransactionCommand.DeleteTransactionAsync(transactionId))
            {
                // The background task reloads the transaction by id and queues
                // PaymentRecordDeleted only if the reload still returns a record with a positive
                // id. The job then carries that reloaded copy.
                ThreadUtils.RunInBackgroundAndForget(Task.Run(async () =>
                {
                    var transaction = await PaymentTransactionCommand.GetTransactionAsync(transactionId, false);
                    if (transaction != null && transaction.Id > 0L)
                        OeCore.Instance.QueueJob<PaymentMessageHelper>(JobQueueType.SystemHighP1Queue,
                                                                       messageHelper: new PaymentMessageHelper(
                                                                                          WorkflowExecutionTriggerType
                                                                                             .PaymentRecordDeleted,
                                                                                          transaction.AccountId,
                                                                                          operatorUserId:
                                                                                          operatedByUserId,
                                                                                          systemEntityRecordId:
                                                                                          transaction.Id)
                                                                                     .InjectParams(currentPaymentTransaction:
                                                                                                       transaction));
                }));
                return true;
            }

        // Reached for an id that is not positive, or when the command reports that the delete did
        // not succeed.
        return false;
    }

    public static Task<PaymentTransactionCollection> GetTransactionsAsync(int pageIndex, int pageSize,
                                                                          long accountId, long customerId = 0,
                                                                          long salesOrderId = 0L,
                                                                          long paymentMethodId = 0L,
                                                                          long paymentSolutionId = 0L,
                                                                          long currencyId = 0L,
                                                                          PaymentStatus[] paymentStatuses = null,
                                                                          EntityStatus[] entityStatuses = null,
                                                                          DateTime? createdOnUtcFrom = null,
                                                                          DateTime? createdOnUtcTo = null,
                                                                          DateTime? updatedOnUtcFrom = null,
                                                                          DateTime? updatedOnUtcTo = null,
                                                                          string orderBy = null)
    {
        // An account id that is not positive yields an empty collection; otherwise every filter is
        // passed unchanged to the command.
        if (accountId <= 0)
            return Task.FromResult(new PaymentTransactionCollection());
        return PaymentTransactionCommand.GetTransactionsAsync(pageIndex, pageSize, accountId, customerId,
                                                              salesOrderId,
                                                              paymentMethodId, paymentSolutionId, currencyId,
                                                              paymentStatuses, entityStatuses, createdOnUtcFrom,
                                                              createdOnUtcTo,
                                                              updatedOnUtcFrom, updatedOnUtcTo, orderBy);
    }

    /// <summary>
    /// Builds a transaction from the order and creates it, with authorise and charge on by default.
    /// Returns null for an id that is not positive, or when the order does not load with that id.
    /// </summary>
    public static async Task<PaymentTransaction> CreatePaymentTransactionByOrderAsync(long orderId,
                                                                                      long selectedSolutionId = 0L,
                                                                                      long selectedPaymentMethodId = 0L,
                                                                                      bool attemptPaymentAuthorise =
                                                                                          true,
                                                                                      bool attemptPaymentCharge =
                                                                                          true,
                                                                                      bool voidOrderOnPaymentFailure =
                                                                                          false,
                                                                                      string paymentReturnUrl = null,
                                                                                      string paymentCancellationUrl =
                                                                                          null,
                                                                                      string createdViaDomainFqdn =
                                                                                          null)
    {
        if (orderId <= 0L) return null;
        var order = await SalesOrderManager.GetSalesOrderAsync(orderId, true, false, false);
        if (order != null && order.Id == orderId)
        {
            // Amount is the order total, so an order with a zero total is marked paid without a
            // gateway call. An explicit method or solution id overrides the order's own. The payer
            // number is the mobile number, or the phone number when the mobile is null or empty.
            // With no selected method id, the method lookup gets 0 and returns null, so the
            // solution comes from this transaction's PaymentSolutionId.
            var newTransaction = new PaymentTransaction
                                 {
                                     AccountId = order.AccountId,
                                     Amount = order.OrderTotal,
                                     CreatedOnUtc = DateTime.UtcNow,
                                     CurrencyId = order.CurrencyId,
                                     BaseCurrencyId = order.BaseCurrencyId,
                                     CurrencyRateToBaseCurrency = order.CurrencyRateToBaseCurrency,
                                     CustomerId = order.CustomerId,
                                     PaymentStatus = PaymentStatus.None,
                                     PaymentType = PaymentType.Unknown,
                                     SalesOrderId = order.Id,
                                     Status = EntityStatus.Active,
                                     UpdatedOnUtc = DateTime.UtcNow,
                                     PaymentMethodId = selectedPaymentMethodId > 0L
                                                           ? selectedPaymentMethodId
                                                           : order.PaymentMethodId,
                                     PaymentSolutionId = selectedSolutionId > 0L
                                                             ? selectedSolutionId
                                                             : order.PaymentSolutionId,
                                     PaymentSolutionType = order.PaymentSolutionType,
                                     BillingAddressId = order.BillingAddressId,
                                     ShippingAddressId = order.ShippingAddressId,
                                     PayerEmail = order.CustomerEmail,
                                     PayerContactNumber = order.CustomerContactMobileNumber.IsNotNullOrEmpty()
                                                              ? order.CustomerContactMobileNumber
                                                              : order.CustomerPhoneNumber
                                 };
            // voidOrderOnPaymentFailure is not passed on. The selected method's solution comes
            // first, then the selected solution, then the order's PaymentSolutionId.
            return await CreateNewTransactionAsync(newTransaction, attemptPaymentAuthorise, attemptPaymentCharge,
                                                   paymentMethod: await PaymentMethodManager
                                                      .GetPaymentMethodAsync(selectedPaymentMethodId),
                                                   paymentReturnUrl: paymentReturnUrl,
                                                   paymentCancellationUrl: paymentCancellationUrl,
                                                   triggerTransactionWorkflowProcess: true,
                                                   createdViaDomainFqdn: createdViaDomainFqdn);
        }

        return null;
    }
}
