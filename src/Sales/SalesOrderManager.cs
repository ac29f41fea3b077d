/*
 * Coordinates the sales order lifecycle on top of SalesOrderCommand and related managers.
 * CreateSalesOrderAsync persists a new order, can create a user for the customer, picks or creates
 * a payment method, opens a payment transaction, then queues workflow messages and stock jobs.
 * CalculateSalesOrderAsync prices a copy of an order without saving it: it caps quantities to
 * stock, applies tax, shipping and promotions, and recomputes totals. The update methods re-read
 * orders after saving so that the queued messages carry fresh data. The remaining methods build
 * summary and time-bucketed performance reports, and render order documents to PDF from message
 * templates, caching the result in blob storage.
 */
#region

using TorroZo.Common.BizServices;
using TorroZo.Common.Customers;
using TorroZo.Common.Inventory;
using TorroZo.Core.Customers;
using TorroZo.Core.Inventory;
using TorroZo.Core.Messaging;
using TorroZo.Core.Products;
using TorroZo.Core.Sales.MessageTemplates;
using TorroZo.Core.Sites;
using TorroZo.Core.Storage;
using TorroZo.Core.WebServices;
using TorroZo.Shared.Extensions;
using TorroZo.Shared.Helpers;
using iText.Html2pdf;
using Newtonsoft.Json;
using TorroZo.Common.Accounts;
using TorroZo.Common.Addresses;
using TorroZo.Common.BizDataJobs;
using TorroZo.Common.Messaging;
using TorroZo.Common.Payments;
using TorroZo.Common.Payments.Cash;
using TorroZo.Common.Products;
using TorroZo.Common.Promotions;
using TorroZo.Common.Sales;
using TorroZo.Common.Sales.Reports;
using TorroZo.Common.Shipping;
using TorroZo.Common.Storage;
using TorroZo.Common.Taxes;
using TorroZo.Common.Users;
using TorroZo.Core.Accounts;
using TorroZo.Core.Payments;
using TorroZo.Core.Promotions;
using TorroZo.Core.Shippings;
using TorroZo.Core.SalesChannels;
using TorroZo.Core.Users;
using TorroZo.Data.Sales;
using TorroZo.Common.Sites;
using TorroZo.Data.Addresses;
using TorroZo.Data.Shippings;
using TorroZo.Common.Workflows;

#endregion

namespace TorroZo.Core.Sales;

/// <summary>
/// Stateless entry point. Each method validates its arguments, then delegates persistence to the
/// command classes and side effects to the job queue.
/// </summary>
public static class SalesOrderManager
{
    /// <summary>
    /// Returns null when the input fails validation or the order cannot be saved. Otherwise it
    /// returns the ids and statuses produced along the way. A later step that fails, such as user
    /// creation or payment, leaves its field on the result unset but does not undo the saved order.
    /// </summary>
    public static async Task<SalesOrderCreationResult> CreateSalesOrderAsync(SalesOrder order,
        Customer? newCustomer = null,
        Address? newBillingAddress = null, Address? newShippingAddress = null, Contact newContact = null,
        string? newUsername = null, string? newUserEmail = null, string? newUserPassword = null,
        PaymentMethod? paymentMethod = null, PaymentCardData? paymentCardData = null,
        PaymentCashData? paymentCashData = null,
        bool attemptPaymentAuthorise = true, bool attemptPaymentCharge = true, bool voidOrderOnPaymentFailure = false,
        long createdBySiteId = 0, string paymentReturnUrl = null, string paymentCancellationUrl = null,
        long operatedByUserId = 0, bool triggerOrderWorkflowProcess = true,
        bool triggerTransactionWorkflowProcess = true, bool savePaymentMethodIfNew = true,
        bool createNewUserRequested = false,
        string createdViaDomainFqdn = null)
    {
        // Because && binds tighter than ||, the order is rejected in three cases: it lacks a
        // positive AccountId and CurrencyId; it has no CustomerId and the new customer is missing,
        // unnamed or owned by another account; or it has no items.
        if (order is not { AccountId: > 0, CurrencyId: > 0 }
            || order.CustomerId <= 0
            && (newCustomer is null
                || newCustomer.Name.IsNullOrEmpty()
                || newCustomer.OwnerAccountId != order.AccountId)
            || !(order.OrderItems?.Count > 0))
        {
            return null;
        }

        var creationResult = new SalesOrderCreationResult();
        // The order is saved first, together with any new customer, contact and addresses.
        // Everything after this point works from the saved copy's ids.
        var newOrder = await SalesOrderCommand.CreateSalesOrderAsync(order, newCustomer, newContact, newBillingAddress,
            newShippingAddress, false, false);
        if (!(newOrder?.Id > 0))
        {
            return null;
        }

        creationResult.OrderId = newOrder!.Id;
        creationResult.CustomerContactId = newOrder.CustomerContactId;
        creationResult.CustomerId = newOrder.CustomerId;
        TorroZoUser? newUser = null;
        // A login is created only when the caller asks for one, an email is given, and the saved
        // order has a customer to link it to. A failure here is not reported beyond the missing
        // NewUserId.
        if (createNewUserRequested && newUserEmail.IsNotNullOrEmpty() && newOrder.CustomerId > 0)
        {
            newUser = new()
            {
                CreatedOnUtc = DateTime.UtcNow,
                AssociatedCustomerId = newOrder.CustomerId,
                AssociatedContactId = newOrder.CustomerContactId,
                Email = newUserEmail,
                PhoneNumber = newOrder.CustomerContactMobileNumber ?? newOrder.CustomerPhoneNumber,
                OwnerAccountId = order.AccountId,
                Status = EntityStatus.Active,
                Username = newUsername.IsNotNullOrEmpty() ? newUsername : newUserEmail
            };

            var newUserResult = await TorroZoUserManager.CreateUserForCustomerAsync(
                newUser,
                order.AccountId,
                createdForContactId: newOrder.CustomerContactId,
                createdForCustomerId: newOrder.CustomerId,
                createdBySiteId: createdBySiteId,
                password: newUserPassword
                );
            if (newUserResult.Result == UserActionResultDescriber.Success)
            {
                creationResult.NewUserId = newUserResult.UserId;
            }
        }

        PaymentMethod? paymentMethodUsed = null;
        PaymentSolution? paymentSolution;
        // A payment solution named on the supplied method takes precedence over the one on the
        // order.
        if (paymentMethod?.PaymentSolutionId > 0)
        {
            paymentSolution = await PaymentSolutionManager.GetPaymentSolutionAsync(paymentMethod.PaymentSolutionId);
        }
        else
        {
            paymentSolution = await PaymentSolutionManager.GetPaymentSolutionAsync(order.PaymentSolutionId);
        }

        // Four sources are tried in turn. A caller method with a solution and metadata is created.
        // Otherwise the order's stored method is loaded. Otherwise a cash receipt builds an
        // in-memory cash method. Otherwise a bare method of the order's solution type is created.
        if (paymentMethod is { PaymentSolutionId: > 0 } && paymentMethod.MetaData?.Count > 0)
        {
            paymentMethod = await PaymentMethodManager.CreatePaymentMethodAsync(paymentMethod, paymentCardData);
            if (paymentMethod?.Id > 0)
            {
                paymentMethodUsed = paymentMethod;
            }
        }
        else if (newOrder.PaymentMethodId > 0)
        {
            paymentMethodUsed = await PaymentMethodManager.GetPaymentMethodAsync(newOrder.PaymentMethodId);
        }

        else if (paymentCashData is { CashReceipt: > 0 })
        {
            // This cash method is not persisted in this method, so it only feeds the transaction.
            // The receipt details travel as JSON in MethodSettingJson.
            paymentMethodUsed = new()
            {
                Status = EntityStatus.Active,
                CustomerId = newOrder.CustomerId,
                SolutionType = PaymentSolutionType.Cash,
                VendorAccountId = newOrder.AccountId,
                PaymentSolutionId = newOrder.PaymentSolutionId,
                MethodSettingJson = ObjectUtils.JsonSerialize(paymentCashData),
            };
        }
        else
        {
            paymentMethod = await PaymentMethodManager.CreatePaymentMethodAsync(
                new()
                {
                    Status = EntityStatus.Active,
                    CustomerId = newOrder.CustomerId,
                    SolutionType = newOrder.PaymentSolutionType,
                    VendorAccountId = newOrder.AccountId,
                    PaymentSolutionId = newOrder.PaymentSolutionId,
                }, paymentCardData);
            
            if (paymentMethod?.Id > 0)
            {
                paymentMethodUsed = paymentMethod;
            }
        }

        // Only a method with a stored id is reported back to the caller.
        if (paymentMethodUsed?.Id > 0)
        {
            creationResult.PaymentMethodId = paymentMethodUsed.Id;
        }

        PaymentTransaction? transaction = null;
        // A transaction is opened only for a positive total and when there is an active method or
        // a resolved solution to charge through. Zero-total orders skip payment entirely.
        if (order.OrderTotal > 0
            && (paymentMethodUsed?.Status == EntityStatus.Active || paymentSolution?.Id > 0))
        {
            // The solution's type is preferred. The method's type is used only when no solution
            // was found.
            creationResult.PaymentSolutionType = paymentSolution?.SolutionType ?? paymentMethodUsed.SolutionType;
            transaction = new PaymentTransaction()
            {
                AccountId = newOrder.AccountId,
                Amount = newOrder.OrderTotal,
                CreatedOnUtc = DateTime.UtcNow,
                CurrencyId = newOrder.CurrencyId,
                BaseCurrencyId = newOrder.BaseCurrencyId,
                CurrencyRateToBaseCurrency = newOrder.CurrencyRateToBaseCurrency,
                CustomerId = newOrder.CustomerId,
                PaymentMethodId = paymentMethodUsed?.Id ?? 0,
                PaymentStatus = PaymentStatus.Pending,
                PaymentType = PaymentType.Payment,
                SalesOrderId = newOrder.Id,
                Status = EntityStatus.Active,
                BillingAddressId = newOrder.BillingAddressId,
                ShippingAddressId = newOrder.ShippingAddressId,
                PayerEmail = newOrder.CustomerEmail,
                PayerContactNumber = newOrder.CustomerContactMobileNumber.IsNotNullOrEmpty()
                    ? newOrder.CustomerContactMobileNumber
                    : newOrder.CustomerPhoneNumber,
                JsonTransactionResult = paymentCashData?.CashReceipt > 0
                    ? ObjectUtils.JsonSerialize(paymentCashData)
                    : null,
                UpdatedOnUtc = DateTime.UtcNow,
            };

            // CreateNewTransactionAsync returns the stored transaction, which may be authorised or
            // charged depending on the two attempt flags. Its PaymentStatus drives the two status
            // changes below.
            transaction = await PaymentTransactionManager.CreateNewTransactionAsync(
                transaction, attemptPaymentAuthorise, attemptPaymentCharge, paymentSolution, paymentMethodUsed,
                paymentReturnUrl, paymentCancellationUrl, operatedByUserId, triggerTransactionWorkflowProcess,
                createdViaDomainFqdn);
            if (transaction?.Id > 0)
            {
                creationResult.PaymentTransactionId = transaction.Id;
                creationResult.PaymentTransactionResult =
                    transaction.JsonTransactionResult?.JsonDeserialize<PaymentTransactionResult>();
                creationResult.PaymentStatus = transaction.PaymentStatus;
            }

            // Voiding happens only when the caller opted in and the payment explicitly failed. A
            // Pending status leaves the order untouched.
            if (voidOrderOnPaymentFailure && transaction?.PaymentStatus == PaymentStatus.Failed)
            {
                newOrder.OrderStatus = OrderStatus.Void;
                newOrder.Status = EntityStatus.Archived;
                // Goes through UpdateSalesOrderStatusAsync, so its workflow messages for the
                // update are also queued. The result's OrderStatus changes only if the store
                // accepted the change.
                if (await UpdateSalesOrderStatusAsync(new[] { newOrder.Id }, OrderStatus.Void,
                        EntityStatus.Archived))
                {
                    creationResult.OrderStatus = OrderStatus.Void;
                }
            }

            // A paid order is parked in WaitingForShippingAddress only when no new shipping
            // address line was given and the saved order has no shipping address id.
            if (transaction?.PaymentStatus == PaymentStatus.Paid
                && (StringExtensions.IsNullOrEmpty(newShippingAddress?.AddressLine1))
                && newOrder?.ShippingAddressId <= 0)
            {
                newOrder.OrderStatus = OrderStatus.WaitingForShippingAddress;
                if (await UpdateSalesOrderStatusAsync(new[] { newOrder.Id }, OrderStatus.WaitingForShippingAddress,
                        EntityStatus.Active))
                {
                    creationResult.OrderStatus =
                        OrderStatus.WaitingForShippingAddress;
                }
            }
        }
        
        // paymentMethod holds either the method created above or, when neither creation branch
        // ran, the caller's own object. Any of these with an id is promoted to Main.
        if (savePaymentMethodIfNew && paymentMethod?.Id > 0)
        {
            paymentMethod.Status = EntityStatus.Main;
            paymentMethod = await PaymentMethodManager.UpdatePaymentMethodAsync(paymentMethod);
        }

        if (triggerOrderWorkflowProcess)
        {
            // Reloaded with items and address details so the message sees the stored state rather
            // than the input order.
            var createdOrder = await GetSalesOrderAsync(newOrder!.Id, true, true);
            if (createdOrder is { Id: > 0 })
            {
                OeCore.Instance.QueueJob<SalesOrderMessageHelper>(JobQueueType.PrimarySystemMessage,
                    new SalesOrderMessageHelper(WorkflowExecutionTriggerType.OrderCreatedOnClient,
                        createdOrder.AccountId, 0,
                            operatedByUserId, 0, createdBySiteId, createdOrder.SalesChannelId,
                            createdOrder.Id)
                        .InjectParams(order: createdOrder, orderItems: createdOrder.OrderItems,
                            paymentTransaction: transaction, customer: newCustomer, contact: newContact,
                            user: newUser,
                            shippingAddress: createdOrder.ShippingAddress, billingAddress: createdOrder.BillingAddress)
                );
            }
        }

        // The three stock jobs are queued for every created order, whatever the payment outcome or
        // the workflow flag.
        OeCore.Instance.QueueJob(JobQueueType.WarehouseProductStockSalesActionHandler, newOrder);
        OeCore.Instance.QueueJob(JobQueueType.WarehouseProductStockQuickViewUpdateHandler, newOrder);
        OeCore.Instance.QueueJob(JobQueueType.WarehouseProductStockUpdateHandler, newOrder);
        return creationResult;
    }

    #region Sales Orders

    /// <summary>
    /// Returns null when the account, currency, customer or items are missing. Otherwise it returns
    /// priced data built from a serialised copy, so the caller's order and addresses are not
    /// modified, with one exception: the shipping address object is attached directly further down.
    /// Nothing is saved.
    /// </summary>
    public static async Task<SalesOrderUpdateResponse?> CalculateSalesOrderAsync(SalesOrder order,
        Address? billingAddress = null,
        Address? shippingAddress = null)
    {
        if (order is not { AccountId: > 0, CurrencyId: > 0, CustomerId: > 0 }
            || !(order.OrderItems?.Count > 0))
        {
            return null;
        }

        var updateResponse = new SalesOrderUpdateResponse
        {
            Order = order.JsonSerialize().JsonDeserialize<SalesOrder>(), //always copy the original
            BillingAddress = billingAddress?.JsonSerialize().JsonDeserialize<Address>(),
            ShippingAddress = shippingAddress?.JsonSerialize().JsonDeserialize<Address>(),
            EligibleShippingMethods = new ShippingMethodCollection(),
            RemovedOrderItems = new SalesOrderItemCollection(),
            UpdatedOrderItems = new SalesOrderItemCollection()
        };

        var account = await AccountManager.GetAccountAsync(order.AccountId);
        var salesChannel = await SalesChannelManager.GetSalesChannelAsync(order.SalesChannelId);
        OSite? associateSite = null;
        // CustomerId is positive after the guard above, so the customer is always looked up. It
        // feeds the reverse-charge and VAT-number rules.
        Customer? customer = order.CustomerId > 0 ? await CustomerManager.GetCustomerAsync(order.CustomerId) : null;
        // The sales channel's site is preferred over the order's own AssociatedSiteId.
        if (salesChannel?.AssociatedSiteId > 0
            || order?.AssociatedSiteId > 0)
        {
            associateSite = await TorroZo.Core.Sites.OSiteManager.GetSiteAsync(
                salesChannel?.AssociatedSiteId > 0 ? salesChannel.AssociatedSiteId : order.AssociatedSiteId);
        }

        _ = await PaymentSolutionManager.GetPaymentSolutionAsync(order.PaymentSolutionId);

        if (order.CurrencyId <= 0)
        {
            // Currency falls back from the site to the sales channel to the account, and ends at 0
            // when none is set.
            updateResponse.Order.CurrencyId =
                associateSite?.DefaultCurrencyId ?? salesChannel?.DefaultCurrencyId ?? account?.DefaultCurrencyId ?? 0;
        }

        var reducedOrderItems = new SalesOrderItemCollection();
        var outOfStockOrderItems = new SalesOrderItemCollection();
        // Items are adjusted on the copy. With stock control on, an item whose base volume exceeds
        // availability is cut down. For example, quantity 10 at 0.5 per unit needs 5, and with 3
        // available it becomes floor(3/0.5) = 6. With 0.4 available it becomes 0 and the item
        // counts as out of stock.
        foreach (var item in updateResponse.Order.OrderItems)
        {
            var product = await ProductManager.GetProductAsync(item.ProductId, item.ProductVariantId);
            if (product.StockControlEnabled)
            {
                var maxAllowedQuantity= await ProductStockManager.GetMaxAllowedQuantityInBaseVolumeAsync(product.AccountId, item.ProductId, item.ProductVariantId, updateResponse.Order.OrderStockLocationId);
                if(item.Quantity * item.MeasureVolumeInBaseUnit > maxAllowedQuantity)
                {
                    item.Quantity = Convert.ToInt32(Math.Floor(maxAllowedQuantity/item.MeasureVolumeInBaseUnit));
                    // Subtotal excluding tax is recomputed at once so the later totals use the
                    // reduced quantity.
                    item.SubtotalExclTax = item.Quantity * item.UnitPriceExclTax;
                    if (item.Quantity > 0)
                    {
                        reducedOrderItems.Add(item);    
                    }
                    else
                    {
                        outOfStockOrderItems.Add(item);
                    }
                }
            }
            else if(product.ForceOutOfStock)
            {
                outOfStockOrderItems.Add(item);
            }
        }

        if (reducedOrderItems.Count > 0)
        {
            foreach (var item in reducedOrderItems)
            {
                // Because items are changed in place on the same copied collection, this lookup
                // finds the same object, even for unsaved items that share an Id of 0. Quantities
                // only ever go down.
                var orderItem = updateResponse.Order.OrderItems.FirstOrDefault(ci => ci == item);
                if (orderItem.Quantity > item.Quantity)
                {
                    orderItem.Quantity = item.Quantity;
                }
            }
        }

        if (outOfStockOrderItems.Count > 0)
        {
            foreach (var item in outOfStockOrderItems)
            {
                // Items are matched as the same object, so unsaved items that share an Id of 0
                // cannot match the wrong entry.
                var orderItem = updateResponse.Order.OrderItems.FirstOrDefault(ci => ci == item);
                // The item goes from the returned order, but the caller still learns of it through
                // RemovedOrderItems.
                updateResponse.Order.OrderItems.Remove(orderItem);
            }
        }
        
        // These reassignments replace the empty collections created at the start, so the response
        // lists exactly the reduced and removed items.
        updateResponse.UpdatedOrderItems = reducedOrderItems;
        updateResponse.RemovedOrderItems = outOfStockOrderItems;
        
        // The account decides whether the billing or shipping country sets tax. A missing address
        // gives 0, which then falls back to the account's default country.
        var taxCountryId = (account.TaxDependencyType == TaxDependencyType.BillingAddress
            ? billingAddress?.CountryId
            : shippingAddress?.CountryId).GetValueOrDefault();
        
        if (taxCountryId <= 0)
        {
            taxCountryId = account.DefaultCountryId;
        }

        foreach (var item in updateResponse.Order.OrderItems)
        {
            // For a reverse-charge customer, any positive rate is cleared to zero tax on that
            // line. Items already at zero fall through to the normal path.
            var taxRate = await item.GetProductTaxRateAsync(account, taxCountryId);
            if (customer?.EuTaxReverseChargeAllowed == true && taxRate > 0)
            {
                item.TaxRate = 0;
                item.UnitPriceTax = 0;
                item.SubtotalTax = 0;
                continue;
            }
            item.TaxRate = taxRate;
            item.UnitPriceTax = taxRate;
            // For example, a rate of 0.2 on a subtotal of 50 gives SubtotalTax 10, and
            // UnitPriceTax becomes the unit price times 0.2.
            item.SubtotalTax = item.SubtotalExclTax * taxRate;
            item.UnitPriceTax = item.UnitPriceExclTax * taxRate;
        }

        // With ExcludingVAT pricing, tax is price times quantity times rate. Other calculation
        // types contribute zero tax here.
        updateResponse.Order.ItemsSubtotalExclTax =
            updateResponse.Order.OrderItems?.Sum(item => item.UnitPriceExclTax * item.Quantity) ?? 0m;
        updateResponse.Order.ItemsSubtotalTax =
            updateResponse.Order.OrderItems?.Sum(item => (item.UnitPriceExclTax * item.Quantity) *
                                                         (account.ProductPriceVatCalculationType ==
                                                          PriceVatCalculationType.ExcludingVAT
                                                             ? item.TaxRate
                                                             : 0)) ?? 0m;

        updateResponse.Order.UpdatedOnUtc = DateTime.UtcNow;
        updateResponse.Order.Status = EntityStatus.Active;

        //calculate the final values 
        updateResponse.Order.ItemsSubtotalTax = updateResponse.Order.OrderItems.Sum(item => item.SubtotalTax);
        // The final item subtotals come from the per-line values set above, so a reduced quantity
        // and a zeroed reverse-charge tax are both reflected.
        updateResponse.Order.ItemsSubtotalExclTax = updateResponse.Order.OrderItems.Sum(item => item.SubtotalExclTax);

        //found the eligiable shipping methods
        updateResponse.EligibleShippingMethods =
            await ShippingMethodCommand.GetEligibleShippingMethodsAsync(shippingAddress?.ZipPostcode,
                account.Id,
                shippingAddress?.CountryId > 0
                    ? shippingAddress.CountryId
                    : account.DefaultCountryId,
                associateSite?.Id ?? 0,
                salesChannel?.Id ?? 0);
        // If the order's current shipping method is not among the eligible ones, the first
        // eligible method is chosen. With no eligible methods, the existing id is left as it is.
        if (updateResponse.EligibleShippingMethods?.Count > 0)
        {
            if (updateResponse.EligibleShippingMethods?.Count(item => item.Id == order.ShippingMethodId) <= 0)
            {
                updateResponse.Order.ShippingMethodId = updateResponse.EligibleShippingMethods[0].Id;
            }
        }

        // Shipping cost is priced only when a shipping address was supplied. It needs the address,
        // site and channel on the order that CalculateShippingCost receives.
        if (shippingAddress is not null)
        {
            updateResponse.ShippingAddress = shippingAddress;
            updateResponse.Order.ShippingAddress = shippingAddress;
            updateResponse.Order.ShippingAddressCountry = shippingAddress.Country;
            updateResponse.Order.ShippingAddressPostcode = shippingAddress.ZipPostcode;
            updateResponse.Order.AssociatedSiteId = associateSite?.Id ?? 0;
            updateResponse.Order.SalesChannelId = salesChannel?.Id ?? 0;

            var shippingCost = await CalculateShippingCost(updateResponse.Order);

            updateResponse.Order.ShippingCostExclTax = shippingCost.TotalExclTax;
            updateResponse.Order.ShippingCostTax = shippingCost.Tax;
        }

        var promotionCriterias =
            await PromotionCriterionManager.GetPromotionCriteriaByAccountAsync(account.Id);
        // Only codes that are still valid for the account come back. AppliedCouponCodes is then
        // rewritten to those codes, so invalid codes drop off the returned order.
        var autoApplyPromotionCodes =
            await PromotionCodeManager.GetValidPromotionCodesAsync(account.Id,
                promotionCodes: updateResponse.Order.AppliedCouponCodes);
        updateResponse.Order.AppliedCouponCodes = autoApplyPromotionCodes?.Select(item => item.Code).ToList();
        // Discounts are computed separately for the order total and for shipping, from the same
        // criteria and codes and with the reverse-charge flag. A result with no positive amount
        // resets both of its fields to zero.
        var orderLevelDiscount = await updateResponse.Order.CalculateDiscountAsync(promotionCriterias,
            PromotionType.OrderTotal,
            autoApplyPromotionCodes, account.ProductPriceVatCalculationType,
            customer?.EuTaxReverseChargeAllowed ?? false);
        var shippingCostDiscount = await updateResponse.Order.CalculateDiscountAsync(promotionCriterias,
            PromotionType.ShippingCost, autoApplyPromotionCodes, account.ProductPriceVatCalculationType,
            customer?.EuTaxReverseChargeAllowed ?? false);
        if (orderLevelDiscount is { AmountExclTax: > 0 })
        {
            updateResponse.Order.OrderLevelDiscountExclTax = orderLevelDiscount.AmountExclTax;
            updateResponse.Order.OrderLevelDiscountTax = orderLevelDiscount.AmountTax;
        }
        else
        {
            updateResponse.Order.OrderLevelDiscountTax = 0;
            updateResponse.Order.OrderLevelDiscountExclTax = 0;
        }

        if (shippingCostDiscount is { AmountExclTax: > 0 })
        {
            updateResponse.Order.ShippingCostDiscountExclTax = shippingCostDiscount.AmountExclTax;
            updateResponse.Order.ShippingCostDiscountTax = shippingCostDiscount.AmountTax;
        }
        else
        {
            updateResponse.Order.ShippingCostDiscountTax = 0;
            updateResponse.Order.ShippingCostDiscountExclTax = 0;
        }

        // The total is items minus item discount, plus shipping minus shipping discount, plus
        // payment charges minus order discount. For example, 100 - 0 + 10 - 5 + 0 - 10 = 95. The
        // same formula is applied to tax and to the amount excluding tax.
        updateResponse.Order.OrderTotalTax = updateResponse.Order.ItemsSubtotalTax -
                                             updateResponse.Order.ItemLevelDiscountTax +
                                             updateResponse.Order.ShippingCostTax -
                                             updateResponse.Order.ShippingCostDiscountTax +
                                             updateResponse.Order.PaymentAdditionalChargesTax -
                                             updateResponse.Order.OrderLevelDiscountTax;

        // An order without its own VAT number takes the customer's business tax number.
        if (updateResponse.Order.CustomerVatNumber.IsNullOrEmpty())
        {
            updateResponse.Order.CustomerVatNumber = customer?.BusinessTaxNumber;
        }

        updateResponse.Order.OrderTotalExclTax = updateResponse.Order.ItemsSubtotalExclTax -
                                                 updateResponse.Order.ItemLevelDiscountExclTax +
                                                 updateResponse.Order.ShippingCostExclTax -
                                                 updateResponse.Order.ShippingCostDiscountExclTax +
                                                 updateResponse.Order.PaymentAdditionalChargesExclTax -
                                                 updateResponse.Order.OrderLevelDiscountExclTax;

        return updateResponse;
    }

    /// <summary>
    /// Thin pass-through to SalesOrderCommand, which defines how the cost is worked out.
    /// </summary>
    public static Task<ShippingCost> CalculateShippingCost(SalesOrder order)
    {
        return SalesOrderCommand.CalculateShippingCost(order);
    }

    public static Task<SalesOrderCollection?> GetSalesOrdersAsync(SalesOrderQuery filters)
    {
        return SalesOrderCommand.GetSalesOrdersAsync(filters);
    }

    /// <summary>
    /// Returns null for an invalid order. Otherwise it returns the stored result, reloaded with
    /// addresses when a workflow message is queued.
    /// </summary>
    public static async Task<SalesOrder?> UpdateSalesOrderAsync(SalesOrder order, long operatedByUserId = 0,
        bool triggerOrderWorkflowProcess = true)
    {
        if (order is not { Id: > 0, AccountId: > 0, CurrencyId: > 0, CustomerId: > 0 }
            || !(order.OrderItems?.Count > 0))
        {
            return null;
        }

        // The previous state is read before saving so that an archival can be detected afterwards.
        var previousOrder = await SalesOrderCommand.GetSalesOrderAsync(order.Id, true, false, false);
        var updatedOrder = await SalesOrderCommand.UpdateSalesOrderAsync(order);

        // A message is queued only when both the old and the new record exist under the same id
        // and the caller wants workflows.
        if (previousOrder?.Id > 0 && updatedOrder?.Id == order.Id && previousOrder?.Id == order.Id &&
            triggerOrderWorkflowProcess)
        {
            updatedOrder = await GetSalesOrderAsync(order.Id, true, true);
            if (updatedOrder?.Id > 0)
            {
                OeCore.Instance.QueueJob<SalesOrderMessageHelper>(JobQueueType.PrimarySystemMessage,
                    new SalesOrderMessageHelper(
                            updatedOrder.Status != previousOrder.Status &&
                            updatedOrder.Status == EntityStatus.Archived
                                ? WorkflowExecutionTriggerType.OrderStatusChangedToArchived
                                : WorkflowExecutionTriggerType.OrderUpdatedOnClient
                            , updatedOrder.AccountId, 0,
                            operatedByUserId, 0,
                            0, updatedOrder.SalesChannelId, updatedOrder.Id)
                        .InjectParams(order: updatedOrder, orderItems: updatedOrder.OrderItems,
                            shippingAddress: updatedOrder.ShippingAddress, billingAddress: updatedOrder.BillingAddress)
                );
            }
        }

        return updatedOrder;
    }

    /// <summary>
    /// A non-positive id short-circuits to null without touching the store.
    /// </summary>
    public static Task<SalesOrder?> GetSalesOrderAsync(long orderId, bool returnOrderItems = true,
        bool returnAddressDetails = false, bool skipCache = false)
    {
        if (orderId <= 0)
        {
            return Task.FromResult<SalesOrder?>(null);
        }

        return SalesOrderCommand.GetSalesOrderAsync(orderId, returnOrderItems, returnAddressDetails, skipCache);
    }

    /// <summary>
    /// Needs at least one id and at least one of the two statuses. A null status is passed through
    /// for the command to handle.
    /// </summary>
    public static async Task<bool> UpdateSalesOrderStatusAsync(long[] orderIds, OrderStatus? orderStatus = null,
        EntityStatus? recordStatus = null, long operatedByUserId = 0, bool triggerOrderWorkflowProcess = true)
    {
        if (!(orderIds?.Length > 0) || (orderStatus == null && recordStatus == null))
        {
            return false;
        }

        var result = await SalesOrderCommand.UpdateSalesOrderStatusAsync(orderIds, orderStatus, recordStatus);
        // When the bulk update fails, no messages are queued.
        if (!result)
        {
            return result;
        }

        // Each order is reloaded one at a time so that every message carries its own current items
        // and addresses.
        foreach (var id in orderIds)
        {
            var order = await SalesOrderCommand.GetSalesOrderAsync(id, true, true);
            if (order is { Id: > 0 } && triggerOrderWorkflowProcess)
            {
                OeCore.Instance.QueueJob<SalesOrderMessageHelper>(JobQueueType.PrimarySystemMessage,
                    new SalesOrderMessageHelper(WorkflowExecutionTriggerType.OrderUpdatedOnClient,
                            order.AccountId, 0,
                            operatedByUserId, 0,
                            0, order.SalesChannelId, order.Id)
                        .InjectParams(order: order, orderItems: order.OrderItems,
                            shippingAddress: order.ShippingAddress,
                            billingAddress: order.BillingAddress)
                );
            }
        }

        return result;
    }

    /// <summary>
    /// Retrieves a summary report of sales orders for a specific account
    /// </summary>
    /// <param name="accountId">The ID of the account to generate report for</param>
    /// <param name="dateFrom">Optional start date filter for the report</param>
    /// <param name="dateTo">Optional end date filter for the report</param>
    /// <returns>Sales order summary report</returns>
    public static Task<Common.Sales.Reports.SalesOrderSummaryReport> GetSalesOrderSummaryReportAsync(long accountId,
        DateTime? dateFrom = null,
        DateTime? dateTo = null)
    {
        // A non-positive account yields a null report instead of an empty one.
        if (accountId <= 0)
        {
            return Task.FromResult<Common.Sales.Reports.SalesOrderSummaryReport>(null);
        }

        return SalesOrderCommand.GetSalesOrderSummaryReportAsync(accountId, dateFrom, dateTo);
    }

    /// <summary>
    /// Retrieves performance data for sales orders across different time intervals,
    /// providing metrics like customer count, order count, and order value for visualization
    /// </summary>
    /// <param name="accountId">The ID of the account to generate report for</param>
    /// <param name="dateFrom">Optional start date filter for the report</param>
    /// <param name="dateTo">Optional end date filter for the report</param>
    /// <param name="interval">Time grouping interval: daily, weekly, monthly, or yearly</param>
    /// <returns>Sales performance report with time-series data for charting</returns>
    public static async Task<SalesPerformanceReport> GetSalesPerformanceReportAsync(long accountId,
        DateTime? dateFrom = null,
        DateTime? dateTo = null, string interval = "daily")
    {
        // A non-positive account still returns a report, with zero counts and empty time buckets
        // for the default range.
        var summaryData = new SalesPerformanceReport()
        {
            Data = new List<SalesPerformanceData>(),
            Interval = interval
        };
        var orders = new SalesOrderCollection();
        if (accountId > 0)
        {
            // Only active records in the date range are loaded.
            var filters = new SalesOrderQuery()
            {
                PageIndex = 0,
                PageSize = 0,
                AccountId = accountId,
                DateFrom = dateFrom,
                DateTo = dateTo,
                Status = EntityStatus.Active,
            };
            orders = await SalesOrderCommand.GetSalesOrdersAsync(filters);
        }

        // CustomerCount counts distinct customers. OpenOrderCount is every order that is neither
        // cancelled nor completed.
        summaryData.CustomerCount = orders?.GroupBy(item => item.CustomerId)?.Count() ?? 0;
        summaryData.OrderCount = orders?.Count() ?? 0;
        summaryData.CancelledOrderCount = orders?.Count(item => item.OrderStatus == OrderStatus.Cancelled) ?? 0;
        summaryData.CompletedOrderCount = orders?.Count(item => item.OrderStatus == OrderStatus.Completed) ?? 0;
        summaryData.OpenOrderCount =
            orders?.Count(item => item.OrderStatus != OrderStatus.Cancelled &&
                                  item.OrderStatus != OrderStatus.Completed) ?? 0;
        summaryData.OrderValue = orders?.Sum(item => item.OrderTotal) ?? 0;

        // Without a usable start date, the range is taken from the earliest and latest order
        // creation times. This replaces any given end date as well. When there are no orders, both
        // dates stay as they were.
        if (!dateFrom.IsValidSqlDateTime())
        {
            dateFrom = orders?.Count > 0 ? orders.Min(item => item.CreatedOnUtc) : dateFrom;
            dateTo = orders?.Count > 0 ? orders.Max(item => item.CreatedOnUtc) : dateTo;
        }

        // Each interval fills missing ends with defaults and walks buckets from the start up to
        // and including the end. An interval name that matches no case leaves Data empty but keeps
        // the totals.
        switch (interval)
        {
            case "daily":
                if (!dateTo.IsValidSqlDateTime())
                {
                    dateTo = DateTime.UtcNow;
                }

                if (!dateFrom.IsValidSqlDateTime())
                {
                    // The default daily range is 7 days back from the end date. A start exactly 7
                    // days back gives 8 daily buckets, because the loop is inclusive of the end.
                    dateFrom = dateTo!.Value.AddDays(-7);
                }

                var dailyDate = dateFrom.Value;
                var dailyIndex = 1;
                // SpecifyKind relabels the values as UTC without converting them, so the bucket
                // edges compare directly with CreatedOnUtc.
                dateTo = DateTime.SpecifyKind(dateTo!.Value, DateTimeKind.Utc);
                dailyDate = DateTime.SpecifyKind(dailyDate, DateTimeKind.Utc);
                while (dailyDate <= dateTo.Value)
                {
                    // Each bucket is half-open: the start is included and the next day is
                    // excluded.
                    var filteredOrders = orders?.Where(item =>
                        item.CreatedOnUtc >= dailyDate && item.CreatedOnUtc < dailyDate.AddDays(1)).ToList();

                    var performanceData = new SalesPerformanceData()
                    {
                        Index = dailyIndex,
                        Date = dailyDate,
                        CustomerCount = filteredOrders.GroupBy(item => item.CustomerId).Count(),
                        OrderCount = filteredOrders.Count,
                        OrderValue = filteredOrders.Sum(item => item.OrderTotal),
                    };

                    summaryData.Data.Add(performanceData);
                    dailyDate = dailyDate.AddDays(1);
                    dailyIndex++;
                }

                break;
            case "weekly":
                if (!dateTo.IsValidSqlDateTime())
                {
                    dateTo = DateTime.UtcNow;
                }

                if (!dateFrom.IsValidSqlDateTime())
                {
                    // The default weekly range is one month back.
                    dateFrom = dateTo!.Value.AddMonths(-1);
                }

                var weeklyDate = dateFrom.Value;
                // The first week is moved back to its Monday. For example, a Wednesday start
                // begins two days earlier, and the buckets run Monday through Sunday.
                while (weeklyDate.DayOfWeek != DayOfWeek.Monday)
                {
                    weeklyDate = weeklyDate.AddDays(-1);
                }

                dateTo = DateTime.SpecifyKind(dateTo!.Value, DateTimeKind.Utc);
                weeklyDate = DateTime.SpecifyKind(weeklyDate, DateTimeKind.Utc);
                var weeklyIndex = 1;
                while (weeklyDate <= dateTo.Value)
                {
                    var filteredOrders = orders?.Where(item =>
                        item.CreatedOnUtc >= weeklyDate && item.CreatedOnUtc < weeklyDate.AddDays(7)).ToList();

                    var performanceData = new SalesPerformanceData()
                    {
                        Index = weeklyIndex,
                        Date = weeklyDate,
                        CustomerCount = filteredOrders.GroupBy(item => item.CustomerId).Count(),
                        OrderCount = filteredOrders.Count,
                        OrderValue = filteredOrders.Sum(item => item.OrderTotal),
                    };

                    summaryData.Data.Add(performanceData);
                    weeklyDate = weeklyDate.AddDays(7);
                    weeklyIndex++;
                }

                break;
            case "monthly":
                if (!dateTo.IsValidSqlDateTime())
                {
                    dateTo = DateTime.UtcNow;
                }

                if (!dateFrom.IsValidSqlDateTime())
                {
                    // The default monthly range is one year back.
                    dateFrom = dateTo!.Value.AddYears(-1);
                }

                // Monthly buckets start at midnight on the 1st.
                var monthlyDate = new DateTime(dateFrom.Value.Year, dateFrom.Value.Month, 1);
                // The end of the loop is compared against the 1st of each month, so a partial
                // final month still gets a bucket.
                dateTo = DateTime.SpecifyKind(dateTo!.Value, DateTimeKind.Utc);
                monthlyDate = DateTime.SpecifyKind(monthlyDate, DateTimeKind.Utc);
                var monthlyIndex = 1;
                while (monthlyDate <= dateTo.Value)
                {
                    var filteredOrders =
                        orders?.Where(item => item.CreatedOnUtc >= monthlyDate &&
                                              item.CreatedOnUtc < monthlyDate.AddMonths(1)).ToList();

                    var performanceData = new SalesPerformanceData()
                    {
                        Index = monthlyIndex,
                        Date = monthlyDate,
                        CustomerCount = filteredOrders.GroupBy(item => item.CustomerId).Count(),
                        OrderCount = filteredOrders.Count,
                        OrderValue = filteredOrders.Sum(item => item.OrderTotal),
                    };

                    summaryData.Data.Add(performanceData);
                    monthlyDate = monthlyDate.AddMonths(1);
                    monthlyIndex++;
                }

                break;
            case "yearly":
                if (!dateTo.IsValidSqlDateTime())
                {
                    dateTo = DateTime.UtcNow;
                }

                if (!dateFrom.IsValidSqlDateTime())
                {
                    // The default yearly range is one year back. Buckets start on 1 January of the
                    // start year.
                    dateFrom = dateTo!.Value.AddYears(-1);
                }

                var yearlyDate = new DateTime(dateFrom.Value.Year, 1, 1);
                dateTo = DateTime.SpecifyKind(dateTo!.Value, DateTimeKind.Utc);
                yearlyDate = DateTime.SpecifyKind(yearlyDate, DateTimeKind.Utc);
                var yearlyIndex = 1;
                while (yearlyDate <= dateTo.Value)
                {
                    var filteredOrders =
                        orders?.Where(item =>
                            item.CreatedOnUtc >= yearlyDate &&
                            item.CreatedOnUtc < yearlyDate.AddYears(1).AddMilliseconds(-1)).ToList();

                    var performanceData = new SalesPerformanceData()
                    {
                        Index = yearlyIndex,
                        Date = yearlyDate,
                        CustomerCount = filteredOrders.GroupBy(item => item.CustomerId).Count(),
                        OrderCount = filteredOrders.Count,
                        OrderValue = filteredOrders.Sum(item => item.OrderTotal),
                    };

                    summaryData.Data.Add(performanceData);
                    // Years advance from 1 January, so the bucket count is the number of calendar
                    // years touched by the range.
                    yearlyDate = yearlyDate.AddYears(1);
                    yearlyIndex++;
                }

                break;
        }

        return summaryData;
    }

    /// <summary>
    /// Retrieves a single sales order item by its unique identifier
    /// </summary>
    /// <param name="orderItemId">The ID of the order item to retrieve</param>
    /// <returns>The sales order item if found, otherwise null</returns>
    public static Task<SalesOrderItem?> GetSalesOrderItemAsync(long orderItemId)
    {
        if (orderItemId <= 0)
        {
            return Task.FromResult<SalesOrderItem?>(null);
        }

        return SalesOrderItemCommand.GetSalesOrderItemAsync(orderItemId);
    }

    /// <summary>
    /// Retrieves all line items (products) associated with a specific sales order
    /// </summary>
    /// <param name="orderId">The ID of the sales order to get items for</param>
    /// <returns>Collection of sales order items belonging to the specified order</returns>
    public static Task<SalesOrderItemCollection?> GetSalesOrderItemsAsync(long orderId)
    {
        // Unlike the other getters, an invalid id gives an empty collection rather than null.
        if (orderId <= 0)
        {
            return Task.FromResult(new SalesOrderItemCollection());
        }

        return SalesOrderItemCommand.GetSalesOrderItemsAsync(orderId, false);
    }

    /// <summary>
    /// Returns null when the order has no account or id, when no document type is selected, when no
    /// template exists, or when the template produced no message.
    /// </summary>
    public static async Task<byte[]?> GenerateSalesDocPdfAsync(SalesOrder? order, bool isInvoice = false,
        bool isOrderConfirmation = false, bool isPackingSlip = false, bool forceRegenerate = false)
    {
        if (order?.AccountId > 0 && order.Id > 0)
        {
            // Path precedence is confirmation, then packing slip, then invoice. Without any flag,
            // the invoice path is used.
            var pdfDocPath = isOrderConfirmation
                ? order.DocOrderPdfPath
                : isPackingSlip
                    ? order.DocPackingSlipPdfPath
                    : order.DocInvoicePdfPath;
            MemoryStream? pdfStream = null;
            if (!forceRegenerate)
            {
                // Unless regeneration is forced, a non-empty stored PDF is returned as is. This
                // includes an invoice found with no flag set.
                pdfStream =
                    await OeCore.InstanceDefault.BizDataAzureStorage.GetAsync<MemoryStream>(path: pdfDocPath);
                if (pdfStream?.Length > 0)
                {
                    return pdfStream?.ToArray();
                }
            }

            // The action precedence is invoice, then confirmation, then packing slip. With no
            // flag, the value is null and the method stops after the cache check.
            var systemActionId = isInvoice
                ? "msg.sales.order.invoice"
                : isOrderConfirmation
                    ? "msg.sales.order.confirmation"
                    : isPackingSlip
                        ? "msg.sales.order.packingslip"
                        : null;

            if (systemActionId.IsNullOrEmpty())
            {
                return null;
            }

            // Looked up before rendering so that the rendered PDF either refreshes the existing
            // record or creates a new one at the same path.
            var existingFileItem =
                await FileItemManager.GetFileItemByPath(order.AccountId, StorageType.AzureBlob, pdfDocPath);
            var messageTemplate = await MessageTemplateManager.GetTemplateAsync(order.AccountId, 0,
                order.SalesChannelId, systemActionId);
            if (messageTemplate?.Id > 0)
            {
                // The template is rendered as a message with the order's items and addresses
                // injected. Only the first message's content is converted.
                var orderPdfMessage = await MessageManager.SendMessageFromTemplateAsync(
                    new SalesOrderMessageHelper(WorkflowExecutionTriggerType.DirectSystemTriggerFromClient,
                            order.AccountId, 0,
                            order.CreatedByOperatorUserId, 0, 0, order.SalesChannelId, order.Id)
                        .InjectParams(order: order, orderItems: order.OrderItems, shippingAddress: order.ShippingAddress,
                            billingAddress: order.BillingAddress)
                        .GenerateInput(), order.AccountId, 0, order.SalesChannelId, systemActionId,
                    associatedTemplate: messageTemplate);

                if (orderPdfMessage?.Count > 0)
                {
                    using (var mstr = new MemoryStream())
                    {
                        // iText renders the HTML content into the PDF stream.
                        HtmlConverter.ConvertToPdf(orderPdfMessage[0].Content, mstr);
                        var bytes = mstr?.ToArray();
                        // An empty render skips storage and returns the empty array.
                        if (bytes is { Length: > 0 })
                        {
                            var fileInfo = new FileInfo(pdfDocPath);
                            if (existingFileItem?.Id > 0)
                            {
                                existingFileItem.FileExtensionName = FileUtils.GetFileExtensionName(pdfDocPath);
                                existingFileItem.Name = fileInfo.Name;
                                existingFileItem.DirectAccessPath = pdfDocPath;
                                existingFileItem.DirectAccessDomain =
                                    OeCore.InstanceDefault.BizDataStorageEndpoint;
                            }

                            var newItem = new FileItem()
                            {
                                AccountId = order.AccountId,
                                FileExtensionName = FileUtils.GetFileExtensionName(pdfDocPath),
                                Name = fileInfo.Name,
                                IsPublic = false,
                                Status = EntityStatus.Active,
                                FileType = FileType.GenericFile,
                                FileSize = bytes.Length,
                                StorageType = StorageType.AzureBlob,
                                DirectAccessPath = pdfDocPath,
                                DirectAccessDomain = OeCore.InstanceDefault.BizDataStorageEndpoint
                            };

                            // An existing record is refreshed in place with the new bytes.
                            // Otherwise a private generic file record is created at the document
                            // path.
                            if (existingFileItem?.Id > 0)
                            {
                                await FileItemManager.UpdateFileItemAsync(existingFileItem,
                                    new MemoryStream(bytes));
                            }
                            else
                            {
                                await FileItemManager.CreateFileItemAsync(newItem, new MemoryStream(bytes));
                            }
                        }

                        // The bytes are returned even if storing them did not succeed, since the
                        // storage calls' results are not checked.
                        return bytes;
                    }
                }
            }
        }

        return null;
    }

    #endregion Sales Orders
}
