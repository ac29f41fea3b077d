/*
 * Workflow message helper for customer triggers; the constructor forwards every context value to
 * the base class and uses the Customer type's full name as the entity type. InjectParams must be
 * called before processing. It sets the target customer, syncs SystemEntityRecordId and registers
 * the customer as the "customer" message variable, which ValidateMandatoryParams then checks.
 */
using TorroZo.Common.Customers;
using TorroZo.Common.Users;
using TorroZo.Common.Workflows;

namespace TorroZo.Core.Customers.MessageTemplates;

public class CustomerMessageHelper : TorroZoMessageTemplateHelper
{
    public Customer TargetCustomer { get; set; }

    /// <summary>
    /// Falls back to SystemEntityRecordId until a customer is set, which lets InjectParams load one
    /// by that id.
    /// </summary>
    public long TargetCustomerId => TargetCustomer?.Id ?? SystemEntityRecordId;

    private readonly TorroZoMessageVariable _varTargetCustomer = new TorroZoMessageVariable
    {
        Name = "Target Customer",
        Description = "Target Customer Object",
        VariableName = "customer",
    };

    public CustomerMessageHelper(WorkflowExecutionTriggerType triggerType,
        long ownerAccountId = 0,
        long customEntityId = 0,
        long operatorUserId = 0,
        long operatorContactId = 0,
        long siteId = 0,
        long salesChannelId = 0,
        long systemEntityRecordId = 0,
        long customEntityRecordId = 0,
        TorroZoUser operatorUser = null,
        Contact operatorContact = null,
        Common.Sites.OSite site = null,
        Common.Accounts.TorroZoAccount ownerAccount = null
        ) : base(triggerType, ownerAccountId, customEntityId, operatorUserId, operatorContactId, siteId, salesChannelId,
        systemEntityRecordId, customEntityRecordId, typeof(Customer).FullName, operatorUser, operatorContact, site, ownerAccount)
    {
    }

    public CustomerMessageHelper InjectParams(Customer currentCustomer = null)
    {
        // When no customer is passed in, the record is loaded synchronously by blocking on the
        // async call.
        TargetCustomer = currentCustomer ?? CustomerManager.GetCustomerAsync(TargetCustomerId).GetAwaiter()
            .GetResult();
        _varTargetCustomer.Data = TargetCustomer;
        if (currentCustomer != null)
        {
            SystemEntityRecordId = currentCustomer.Id;
        }

        AddMessageVariables([_varTargetCustomer]);
        return this;
    }

    public override void ValidateMandatoryParams()
    {
        // The checks run in this order. A null customer fails the id match here. A customer whose
        // Id and the record id are both 0 passes this check and then hits the missing-params error
        // below.
        if (TargetCustomer?.Id != SystemEntityRecordId)
        {
            throw new TorroZoSecurityException(
                "System Entity Record Id does not match with target entity object");
        }

        if (TargetCustomer?.Id <= 0)
        {
            throw new TorroZoException(
                "Customer Message require injecting additional params using InjectParams() method.");
        }
    }
}
