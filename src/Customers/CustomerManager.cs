/*
 * Coordinates customer reads, creation, updates, deletion and reporting on top of CustomerCommand,
 * adding account-level defaults and side effects. Writes check the owner account and the name
 * first. After a successful create, update or delete, a CustomerMessageHelper is built with the
 * matching trigger type, given the customer through InjectParams, and its workflow is processed.
 * Creation also posts a notice to a webhook first. Deletion runs its workflow in the background,
 * so the caller gets its answer without waiting for it.
 */
using TorroZo.Common.Accounts;
using TorroZo.Common.Customers;
using TorroZo.Common.Customers.Reports;
using TorroZo.Common.Workflows;
using TorroZo.Core.Accounts;
using TorroZo.Core.Customers.MessageTemplates;
using TorroZo.Core.Sales;
using TorroZo.Data.Customers;
using static TorroZo.SlackWebhook;

namespace TorroZo.Core.Customers;

public class CustomerManager
{
    public static Task<CustomerCollection> GetCustomersAsync(CustomerQuery query)
    {
        // Queries without a positive owner account return an empty collection, not null, and never
        // reach the data layer.
        if (query.OwnerAccountId > 0)
        {
            return CustomerCommand.GetCustomersAsync(query);
        }

        return Task.FromResult(new CustomerCollection());
    }

    public static async Task<bool> DeleteCustomerAsync(long customerId, long deletedByOperatorUserId = 0)

    {
        if (customerId > 0)
        {
            if (await CustomerCommand.DeleteCustomerAsync(customerId))
            {
                // Fire-and-forget: true is returned as soon as the delete succeeds, and the
                // customer is reloaded by id inside the task to feed the CustomerDeleted workflow.
                ThreadUtils.RunInBackgroundAndForget(Task.Run(async () =>
                {
                    var cus = await GetCustomerAsync(customerId);
                    new CustomerMessageHelper(
                            WorkflowExecutionTriggerType.CustomerDeleted,
                            ownerAccountId: cus.OwnerAccountId,
                            operatorUserId: deletedByOperatorUserId,
                            systemEntityRecordId: customerId)
                        .InjectParams(cus).ProcessImmediateWorkflow();
                }));

                return true;
            }
        }

        return false;
    }

    public static async Task<Customer> CreateCustomerAsync(Customer customer,
        long[] customerGroupIds = null,
        long createdByOperatorUserId = 0,
        bool triggerWorkflow = true)
    {
        if (customer?.OwnerAccountId > 0 && customer.Name.IsNotNullOrEmpty())
        {
            // A customer with no sales channel gets the owner account's default one before the
            // channel's default group is read.
            if (customer.AssociatedSalesChannelId <= 0)
            {
                var acc = await AccountManager.GetAccountAsync(customer.OwnerAccountId);
                customer.AssociatedSalesChannelId = acc.DefaultSalesChannelId;
            }

            var salesChannel = await SalesChannelManager.GetSalesChannelAsync(customer.AssociatedSalesChannelId);
            if (salesChannel?.DefaultCustomerGroupId > 0)
            {
                customerGroupIds ??= [];
                // FirstOrDefault on a long[] yields 0 when no match is found, so the channel's
                // default group is appended only once: groups [3] with default 7 become [3, 7],
                // while [3, 7] stays as it is.
                if (customerGroupIds?.FirstOrDefault(item => item == salesChannel.DefaultCustomerGroupId) == 0)
                {
                    customerGroupIds = customerGroupIds.Append(salesChannel.DefaultCustomerGroupId).ToArray();
                }
            }

            var result = await CustomerCommand.CreateCustomerAsync(customer, customerGroupIds);
            if (result?.Id > 0)
            {
                // Send message to Slack
                await TorroZoWebhook.SendAsync($":man_in_tuxedo: New Customer *{result.Name}* created.\n" +
                                              $"*UTC Time:*  {customer.CreatedOnUtc}\n" +
                                              $"*Country:*  {customer.Country}\n" +
                                              $"*Office phone:*  {customer.OfficePhone}\n" +
                                              $"*Email:*  {customer.PrimaryEmail}\n" +
                                              $"<https://portal.example/ucp/customer/{result.Id}/general|click here> to check customer details.", result.OwnerAccountId);
                // Setting triggerWorkflow to false skips only the CustomerCreated workflow; the
                // webhook notice above is still sent.
                if (triggerWorkflow)
                {
                    new CustomerMessageHelper(
                            WorkflowExecutionTriggerType.CustomerCreated,
                            ownerAccountId: customer.OwnerAccountId,
                            operatorUserId: createdByOperatorUserId,
                            systemEntityRecordId: result.Id)
                        .InjectParams(result).ProcessImmediateWorkflow();
                }
            }

            return result;
        }

        return null;
    }

    public static Task<Customer> GetCustomerAsync(long customerId, bool skipCache = false)
    {
        if (customerId <= 0)
        {
            return Task.FromResult<Customer>(null);
        }

        // The second argument is passed as its default value, and skipCache is forwarded
        // unchanged.
        return CustomerCommand.GetCustomerAsync(customerId, default, skipCache);
    }

    public static async Task<Customer> UpdateCustomerAsync(Customer customer, long updatedByOperatorUserId = 0,
        bool triggerWorkflow = true)
    {
        if (customer?.Id > 0)
        {
            // Updates need an existing Id plus the same owner account and name checks as creation;
            // the workflow runs only for a stored result with triggerWorkflow set.
            if (customer?.OwnerAccountId > 0 && customer.Name.IsNotNullOrEmpty())
            {
                var result = await CustomerCommand.UpdateCustomerAsync(customer);
                if (result?.Id > 0 && triggerWorkflow)
                {
                    new CustomerMessageHelper(
                            WorkflowExecutionTriggerType.CustomerUpdated,
                            ownerAccountId: customer.OwnerAccountId,
                            operatorUserId: updatedByOperatorUserId,
                            systemEntityRecordId: result.Id)
                        .InjectParams(result).ProcessImmediateWorkflow();
                }

                return result;
            }
        }

        return null;
    }

    public static Task<CustomerSummaryReport> GetCustomerSummaryReportAsync(long accountId,
        DateTime? dateFrom = default,
        DateTime? dateTo = default)
    {
        // Null date bounds are forwarded as given, and a non-positive account id yields a null
        // report without a query.
        if (accountId > 0)
        {
            return CustomerCommand.GetCustomerSummaryReportAsync(accountId, dateFrom, dateTo);
        }

        return Task.FromResult<CustomerSummaryReport>(null);
    }
}
