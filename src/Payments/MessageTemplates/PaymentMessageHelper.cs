/*
 * Supplies template variables for messages about a payment transaction. After construction,
 * InjectParams resolves eight related entities. Each one comes from an argument, a value already
 * set, or a blocking lookup by an id derived from entities resolved before it. The resolved
 * objects become the Data of named variables, which are registered with the base helper.
 * ValidateMandatoryParams then requires the resolved transaction to match SystemEntityRecordId.
 * Order matters because each later id falls back to an earlier object: the transaction feeds the
 * order, the order feeds the customer, contact and addresses, and the contact feeds the user.
 */
using TorroZo.Common;
using TorroZo.Common.Accounts;
using TorroZo.Common.Addresses;
using TorroZo.Common.Customers;
using TorroZo.Common.Entities;
using TorroZo.Common.Payments;
using TorroZo.Common.Sales;
using TorroZo.Common.Sites;
using TorroZo.Common.Users;
using TorroZo.Common.Workflows;
using TorroZo.Core.Addresses;
using TorroZo.Core.Customers;
using TorroZo.Core.Email;
using TorroZo.Core.Sales;
using TorroZo.Core.Users;
using TorroZo.Restme.Utils;
using System;
using System.Collections.Generic;

namespace TorroZo.Core.Payments.MessageTemplates
{
   public class PaymentMessageHelper : TorroZoMessageTemplateHelper
   {
      public PaymentTransaction TargetPaymentTransaction { get; set; }

      /// <summary>
      /// Falls back to the base SystemEntityRecordId, which lets InjectParams load the transaction
      /// by the record id when none was supplied.
      /// </summary>
      public long TargetPaymentTransactionId => TargetPaymentTransaction?.Id ?? SystemEntityRecordId;

      public SalesOrder TargetSalesOrder { get; set; }
      /// <summary>
      /// Resolves from an explicit order first, then the transaction's SalesOrderId, and is 0 when
      /// neither is available.
      /// </summary>
      public long TargetSalesOrderId => TargetSalesOrder?.Id ?? TargetPaymentTransaction?.SalesOrderId ?? 0;
      public SalesOrderItemCollection TargetSalesOrderItems { get; set; }

      public Customer TargetCustomer { get; set; }
      /// <summary>
      /// Like the other derived ids below, this reads the set object first, then the related sales
      /// order field, and defaults to 0.
      /// </summary>
      public long TargetCustomerId => TargetCustomer?.Id ?? TargetSalesOrder?.CustomerId ?? 0;
      public Contact TargetCustomerContact { get; set; }
      public long TargetCustomerContactId => TargetCustomerContact?.Id ?? TargetSalesOrder?.CustomerContactId ?? 0;
      public TorroZoUser TargetCustomerUser { get; set; }
      /// <summary>
      /// The user id comes from the contact's AssociatedUserId, so the contact must be resolved
      /// before the user lookup can find anything.
      /// </summary>
      public long TargetCustomerUserId => TargetCustomerUser?.Id ?? TargetCustomerContact?.AssociatedUserId ?? 0;

      public Address TargetShippingAddress { get; set; }
      public long TargetShippingAddressId => TargetShippingAddress?.Id ?? TargetSalesOrder?.ShippingAddressId ?? 0;
      public Address TargetBillingAddress { get; set; }
      public long TargetBillingAddressId => TargetBillingAddress?.Id ?? TargetSalesOrder?.BillingAddressId ?? 0;

      /// <summary>
      /// Each variable exposes an entity to templates under VariableName, and its Data is filled in
      /// InjectParams. The fields are readonly, but the objects they hold are mutated.
      /// </summary>
      readonly TorroZoMessageVariable _varTargetPaymentTransaction = new TorroZoMessageVariable
      {
         Name = "Target Payment Transaction",
         Description = "The Target Payment Transaction Object",
         VariableName = "payment",
         DataFullClassName = typeof(PaymentTransaction).FullName
      };

      readonly TorroZoMessageVariable _varTargetSalesOrder = new()
      {
         Name = "Target Sales Order",
         Description = "The Target Sales Order Object",
         VariableName = "order",
         DataFullClassName = typeof(SalesOrder).FullName
      };

      readonly TorroZoMessageVariable _varTargetSalesOrderItems = new()
      {
         Name = "Target Sales Order Items",
         Description = "The Target Sales Order Items Collection Object",
         VariableName = "order_items",
         DataFullClassName = typeof(SalesOrderItemCollection).FullName
      };

      readonly TorroZoMessageVariable _varTargetCustomer = new()
      {
         Name = "Target Customer",
         Description = "The Target Order's Customer Object",
         VariableName = "customer",
         DataFullClassName = typeof(Customer).FullName
      };

      readonly TorroZoMessageVariable _varTargetCustomerContact = new()
      {
         Name = "Target Customer Contact",
         Description = "The Target Order's Customer Contact Object",
         VariableName = "customer_contact",
         DataFullClassName = typeof(Contact).FullName
      };

      readonly TorroZoMessageVariable _varTargetCustomerUser = new()
      {
         Name = "Target Customer User",
         Description = "The Target Order Customer's User Object (available if order was created by the user)",
         VariableName = "customer_user",
         DataFullClassName = typeof(TorroZoUser).FullName
      };

      readonly TorroZoMessageVariable _varTargetShippingAddress = new()
      {
         Name = "Target Shipping Address",
         Description = "The Target Transaction's Shipping Address Object",
         VariableName = "shipping_address",
         DataFullClassName = typeof(Address).FullName
      };

      readonly TorroZoMessageVariable _varTargetBillingAddress = new()
      {
         Name = "Target Billing Address",
         Description = "The Target Transaction's Billing Address Object",
         VariableName = "billing_address",
         DataFullClassName = typeof(Address).FullName
      };


      /// <summary>
      /// All arguments are forwarded in order, with the PaymentTransaction full type name inserted
      /// as the entity class name for the base helper.
      /// </summary>
      public PaymentMessageHelper(WorkflowExecutionTriggerType triggerType
                                     , long ownerAccountId = 0
                                     , long customEntityId = 0
                                     , long operatorUserId = 0
                                     , long operatorContactId = 0
                                     , long siteId = 0
                                     , long salesChannelId = 0
                                     , long systemEntityRecordId = 0
                                     , long customEntityRecordId = 0
                                     , TorroZoUser operatorUser = null
                                     , Contact operatorContact = null
                                     , OSite site = null
                                     , TorroZoAccount ownerAccount = null
                                     , EntityFieldValueCollection siteSettings = null
                                     , SalesChannel salesChannel = null)
         : base(triggerType
              , ownerAccountId
              , customEntityId
              , operatorUserId
              , operatorContactId
              , siteId
              , salesChannelId
              , systemEntityRecordId
              , customEntityRecordId
              , typeof(PaymentTransaction).FullName
              , operatorUser
              , operatorContact
              , site
              , ownerAccount
              , siteSettings
              , salesChannel)
      {
      }

      /// <summary>
      /// Each target keeps its current value unless an argument replaces it. A lookup runs only
      /// when both are null, and it still runs with id 0 when nothing upstream resolved. Lookups
      /// block the calling thread with GetResult.
      /// </summary>
      public PaymentMessageHelper InjectParams(PaymentTransaction currentPaymentTransaction = null
                                                   , SalesOrder associatedSalesOrder = null
                                                   , SalesOrderItemCollection associatedSalesOrderItems = null
                                                   , Customer associatedSalesOrderCustomer = null
                                                   , Contact associatedSalesOrderCustomerContact = null
                                                   , TorroZoUser associatedSalesOrderCustomerUser = null
                                                   , Address associatedSalesOrderBillingAddress = null
                                                   , Address associatedSalesOrderShippingAddress = null)
      {
         // The transaction is resolved first because TargetSalesOrderId falls back to its
         // SalesOrderId.
         TargetPaymentTransaction = currentPaymentTransaction ?? TargetPaymentTransaction ?? PaymentTransactionManager.GetTransactionAsync(TargetPaymentTransactionId).ConfigureAwait(false).GetAwaiter().GetResult();

         TargetSalesOrder = associatedSalesOrder ?? TargetSalesOrder ?? SalesOrderManager
              .GetSalesOrderAsync(TargetSalesOrderId, true, false, false).ConfigureAwait(false).GetAwaiter()
              .GetResult();


         // Tries the order's own OrderItems before a separate load and ends with an empty
         // collection, so this target is never null afterwards.
         TargetSalesOrderItems = associatedSalesOrderItems ?? TargetSalesOrderItems ?? TargetSalesOrder?.OrderItems ?? SalesOrderManager
              .GetSalesOrderItemsAsync(TargetSalesOrderId).ConfigureAwait(false).GetAwaiter()
              .GetResult() ?? new SalesOrderItemCollection();

         // Uses the sales order resolved just above, so customer, contact and address ids depend
         // on that step.
         TargetCustomer = associatedSalesOrderCustomer ?? TargetCustomer ?? CustomerManager
              .GetCustomerAsync(TargetCustomerId, false).ConfigureAwait(false).GetAwaiter()
              .GetResult();

         TargetCustomerContact = associatedSalesOrderCustomerContact ?? TargetCustomerContact ?? ContactManager
              .GetContactAsync(TargetCustomerContactId).ConfigureAwait(false).GetAwaiter().GetResult();

         // Must follow the contact step, because TargetCustomerUserId reads the contact's
         // AssociatedUserId.
         TargetCustomerUser = associatedSalesOrderCustomerUser ?? TargetCustomerUser ?? TorroZoUserManager
              .GetUserAsync(TargetCustomerUserId).ConfigureAwait(false).GetAwaiter().GetResult();

         TargetShippingAddress = associatedSalesOrderShippingAddress ?? TargetShippingAddress ?? AddressManager
              .GetAddressAsync(TargetShippingAddressId).ConfigureAwait(false).GetAwaiter().GetResult();

         TargetBillingAddress = associatedSalesOrderBillingAddress ?? TargetBillingAddress ?? AddressManager
              .GetAddressAsync(TargetBillingAddressId).ConfigureAwait(false).GetAwaiter().GetResult();

         // Copies the resolved objects into the variables; any target whose lookup found nothing
         // is stored as null Data.
         _varTargetPaymentTransaction.Data = TargetPaymentTransaction;
         _varTargetSalesOrder.Data = TargetSalesOrder;
         _varTargetSalesOrderItems.Data = TargetSalesOrderItems;
         _varTargetCustomer.Data = TargetCustomer;
         _varTargetCustomerContact.Data = TargetCustomerContact;
         _varTargetCustomerUser.Data = TargetCustomerUser;
         _varTargetShippingAddress.Data = TargetShippingAddress;
         _varTargetBillingAddress.Data = TargetBillingAddress;

         // The record id is overwritten only for an explicitly passed transaction, so a
         // transaction loaded by id already agrees with it.
         if (currentPaymentTransaction != null)
         {
            SystemEntityRecordId = currentPaymentTransaction.Id;
         }
         // The list is handed to the base helper on every call, so calling InjectParams again
         // passes the same variable objects once more.
         AddMessageVariables(new List<TorroZoMessageVariable>
                             {
                                _varTargetPaymentTransaction,
                                _varTargetSalesOrder,
                                _varTargetSalesOrderItems,
                                _varTargetCustomer,
                                _varTargetCustomerContact,
                                _varTargetCustomerUser,
                                _varTargetBillingAddress,
                                _varTargetShippingAddress
                             });
         // Returns the same instance so construction and injection can be chained.
         return this;
      }

      public override void ValidateMandatoryParams()
      {
         // A null transaction makes the left side null, which never equals a long, so a missing
         // transaction also throws here. A transaction with Id 42 passes only when
         // SystemEntityRecordId is 42.
         if (TargetPaymentTransaction?.Id != SystemEntityRecordId)
         {
            throw new TorroZoSecurityException("System Entity Record Id does not match with target entity object");
         }

         // Reached only when the ids match, so this throws when both are zero or negative, meaning
         // no record id was set and no transaction was resolved with a real id.
         if (TargetPaymentTransaction?.Id <= 0)
         {
            {
               throw new TorroZoException("Payment Message require injecting additional params using InjectParams() method.", false);
            }
         }
      }
   }
}
