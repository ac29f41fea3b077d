/*
 * Builds the Slack message body for a message template whose config is in Slack format, as a
 * dictionary holding at most one "text" entry. The entity type comes from the template's
 * associated class name, which picks the data key to read ("order", "payment" or "customer"). The
 * workflow trigger type then picks the wording: create, update, delete, or a generic event line.
 * When the config is null or not Slack, the class name matches nothing, the object is missing or
 * has a non-positive Id, or building the text throws, the result is an empty dictionary.
 * GetWebhookDataAsync in WebhookSafeguard calls this after deserializing the template's JSON
 * config.
 */
using System;
using System.Collections.Generic;
using System.Web;
using TorroZo.Common.Customers;
using TorroZo.Common.Messaging;
using TorroZo.Common.Payments;
using TorroZo.Common.Sales;
using TorroZo.Common.Workflows;

namespace TorroZo.Core.Messaging.TemplateHelpers;

public static class SlackMessageTemplateFormatter
{
    /// <summary>
    /// Emoji shortcodes that prefix the update, delete and fallback messages of every entity type,
    /// while each create message uses its own emoji written inline. These are mutable static
    /// fields, so any assignment elsewhere changes the output of all later calls.
    /// </summary>
    private static string GENERAL_ALERT_EMOJI = ":speaker:";
    private static string GENERAL_TIP_EMOJI = ":bulb:";
    private static string GENERAL_DELETE_EMOJI = ":no_entry:";

    /// <summary>
    /// The property pattern below also covers a null config, which yields the empty dictionary.
    /// Once the config is Slack, msgTemplate is read outside any try block, so it must not be null.
    /// </summary>
    public static Dictionary<string, object> WrapFormattedData
    (
        this SlackMessageTemplateConfig config,
        TorroZoMessageTemplate msgTemplate,
        Dictionary<string, TorroZoMessageVariable> data
    )
    {
        // Each path below calls Add at most once, and only after its whole string is built, so the
        // result has either no key or exactly "text".
        var _formattedData = new Dictionary<string, object>();
        if (config is
            {
                MessageFormat: TemplateMessageFormat.Slack
            })
        {
            // A template with no class name matches none of the types below.
            var mapToTypeName = msgTemplate.AssociatedWorkflowSystemDefinitionFullClassName ?? string.Empty;
            // Exact, case-sensitive comparison against the full namespace-qualified type name, so
            // only a stored name that matches character for character selects a branch.
            if (mapToTypeName.Equals(typeof(SalesOrder).FullName))
            {
                try
                {
                    // The as cast yields null for a value of any other type, and the Id check
                    // below then skips the message without raising anything.
                    var salesOrderObj = data.GetObjectValue("order") as SalesOrder;
                    if (salesOrderObj is { Id: > 0 })
                    {
                        switch (msgTemplate.AssociatedWorkflowStageExecutionTriggerType)
                        {
                            case WorkflowExecutionTriggerType.PostCreate:
                                // Contact number and email fall back only on null, not on empty
                                // strings. Shipping cost is gross charge minus gross discount: tax
                                // 2 + net 10 - (discount tax 0.5 + discount net 2.5) gives 9,
                                // shown as "9.00" by N2, which also adds current-culture digit
                                // grouping. The closing <url|label> pair is the link syntax, and
                                // UrlPathEncode escapes characters such as spaces in the path.
                                _formattedData.Add("text", $":shopping_cart: New Order #**{salesOrderObj.Id}** created.\n"
                                                           + $"**Customer:**  {salesOrderObj.CustomerName}\n"
                                                           + $"**Contact:**  {salesOrderObj.CustomerContactFirstName} {salesOrderObj.CustomerContactLastName}\n"
                                                           + $"**Contact number:**  {salesOrderObj.CustomerContactMobileNumber ?? salesOrderObj.CustomerPhoneNumber}\n"
                                                           + $"**Email:**  {salesOrderObj.CustomerContactUserEmail ?? salesOrderObj.CustomerContactEmail ?? salesOrderObj.CustomerEmail}\n"
                                                           + $"**Order Sub Total:**  {salesOrderObj.CurrencyDisplay} {salesOrderObj.ItemsSubtotalExclTax:N2}\n"
                                                           + $"**Shipping Cost:**  {salesOrderObj.CurrencyDisplay} {(salesOrderObj.ShippingCostTax + salesOrderObj.ShippingCostExclTax) - (salesOrderObj.ShippingCostDiscountTax + salesOrderObj.ShippingCostDiscountExclTax):N2}\n"
                                                           + $"**TOTAL:** {salesOrderObj.CurrencyDisplay} {salesOrderObj.OrderTotal:N2}\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/sales/order/{salesOrderObj.Id}")}|click here for details>");
                                break;
                            case WorkflowExecutionTriggerType.PostUpdate:
                                // Same body as the create message apart from the header line, so a
                                // change to the field layout should be made in both places.
                                _formattedData.Add("text", $"{GENERAL_TIP_EMOJI} Order #**{salesOrderObj.Id}** updated.\n"
                                                           + $"**Customer:**  {salesOrderObj.CustomerName}\n"
                                                           + $"**Contact:**  {salesOrderObj.CustomerContactFirstName} {salesOrderObj.CustomerContactLastName}\n"
                                                           + $"**Contact number:**  {salesOrderObj.CustomerContactMobileNumber ?? salesOrderObj.CustomerPhoneNumber}\n"
                                                           + $"**Email:**  {salesOrderObj.CustomerContactUserEmail ?? salesOrderObj.CustomerContactEmail ?? salesOrderObj.CustomerEmail}\n"
                                                           + $"**Order Sub Total:**  {salesOrderObj.CurrencyDisplay} {salesOrderObj.ItemsSubtotalExclTax:N2}\n"
                                                           + $"**Shipping Cost:**  {salesOrderObj.CurrencyDisplay} {(salesOrderObj.ShippingCostTax + salesOrderObj.ShippingCostExclTax) - (salesOrderObj.ShippingCostDiscountTax + salesOrderObj.ShippingCostDiscountExclTax):N2}\n"
                                                           + $"**TOTAL:** {salesOrderObj.CurrencyDisplay} {salesOrderObj.OrderTotal:N2}\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/sales/order/{salesOrderObj.Id}")}|click here for details>");
                                break;
                            case WorkflowExecutionTriggerType.PostDelete:
                                // Delete messages carry only the Id and the link.
                                _formattedData.Add("text", $"{GENERAL_DELETE_EMOJI}  Order #**{salesOrderObj.Id}** deleted.\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/sales/order/{salesOrderObj.Id}")}|click here for details>");
                                break;
                            default:
                                // Any trigger type other than the three above lands here.
                                _formattedData.Add("text", $"{GENERAL_ALERT_EMOJI} Order Event Triggered: #**{salesOrderObj.Id}**\n"
                                                           + "**Check Order Details for further details**\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/sales/order/{salesOrderObj.Id}")}|click here for details>");
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception from reading properties or building the string is logged with
                    // the template Id and swallowed. Because Add is the last step of each case,
                    // nothing partial has been added, and the method returns an empty dictionary.
                    OeCore.LogError($"Parsing [order] object in Mattermost formatter failed. MsgTmpId: {msgTemplate?.Id}\n {ex.Message} \n {ex.StackTrace}");
                }
            }
            else if (mapToTypeName.Equals(typeof(PaymentTransaction).FullName))
            {
                try
                {
                    // Same cast-and-Id guard as the order branch, reading the "payment" key.
                    var paymentTransactionObj = data.GetObjectValue("payment") as PaymentTransaction;
                    if (paymentTransactionObj is { Id: > 0 })
                    {
                        switch (msgTemplate.AssociatedWorkflowStageExecutionTriggerType)
                        {
                            case WorkflowExecutionTriggerType.PostCreate:
                                // The status line comes first, then the TOTAL line with the
                                // currency code and amount.
                                _formattedData.Add("text", $":money_with_wings: New Payment Transaction #**{paymentTransactionObj.Id}** created.\n"
                                                           + $"**Status:** {paymentTransactionObj.PaymentStatus.ToString()}\n"
                                                           + $"**TOTAL:** {paymentTransactionObj.CurrencyThreeLetterCode} {paymentTransactionObj.Amount:N2}\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/payment/{paymentTransactionObj.Id}")}|click here for details>");
                                break;
                            case WorkflowExecutionTriggerType.PostUpdate:
                                // Mirrors the create message below its header line.
                                _formattedData.Add("text", $"{GENERAL_TIP_EMOJI}  Payment Transaction #**{paymentTransactionObj.Id}** updated.\n"
                                                           + $"**Status:** {paymentTransactionObj.PaymentStatus.ToString()}\n"
                                                           + $"**TOTAL:** {paymentTransactionObj.CurrencyThreeLetterCode} {paymentTransactionObj.Amount:N2}\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/payment/{paymentTransactionObj.Id}")}|click here for details>");
                                break;
                            case WorkflowExecutionTriggerType.PostDelete:
                                // Delete messages carry only the Id and the link.
                                _formattedData.Add("text", $"{GENERAL_DELETE_EMOJI}  Payment Transaction #**{paymentTransactionObj.Id}** deleted.\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/payment/{paymentTransactionObj.Id}")}|click here for details>");
                                break;
                            default:
                                // Any trigger type other than the three above lands here.
                                _formattedData.Add("text", $"{GENERAL_ALERT_EMOJI} Payment Transaction Event Triggered: #**{paymentTransactionObj.Id}**\n"
                                                           + "**Check Order Details for further details**\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/payment/{paymentTransactionObj.Id}")}|click here for details>");
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged and swallowed as in the order branch, so the result is empty.
                    OeCore.LogError($"Parsing [paymentTransaction] object in Mattermost formatter failed. MsgTmpId: {msgTemplate?.Id}\n {ex.Message} \n {ex.StackTrace}");
                }
            }
            else if (mapToTypeName.Equals(typeof(Customer).FullName))
            {
                try
                {
                    // Same cast-and-Id guard, reading the "customer" key.
                    var customerObj = data.GetObjectValue("customer") as Customer;
                    if (customerObj is { Id: > 0 })
                    {
                        switch (msgTemplate.AssociatedWorkflowStageExecutionTriggerType)
                        {
                            case WorkflowExecutionTriggerType.PostCreate:
                                // Customer messages mark labels with single asterisks, whereas the
                                // order and payment messages use double asterisks.
                                _formattedData.Add("text", $":business_suit_levitating: New Customer *{customerObj.Id}* created.\n"
                                                           + $"*Name:*  {customerObj.Name}\n"
                                                           + $"*Country:*  {customerObj.Country}\n"
                                                           + $"*Office phone:*  {customerObj.OfficePhone}\n"
                                                           + $"*Email:*  {customerObj.PrimaryEmail}\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/customer/{customerObj.Id}")}|click here for details>");
                                break;
                            case WorkflowExecutionTriggerType.PostUpdate:
                                _formattedData.Add("text", $"{GENERAL_TIP_EMOJI}  Customer *{customerObj.Id}* updated.\n"
                                                           + $"*Name:*  {customerObj.Name}\n"
                                                           + $"*Country:*  {customerObj.Country}\n"
                                                           + $"*Office phone:*  {customerObj.OfficePhone}\n"
                                                           + $"*Email:*  {customerObj.PrimaryEmail}\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/customer/{customerObj.Id}")}|click here for details>");
                                break;
                            case WorkflowExecutionTriggerType.PostDelete:
                                // Unlike the order and payment delete messages, this one also
                                // shows the customer's name.
                                _formattedData.Add("text", $"{GENERAL_DELETE_EMOJI} Customer *{customerObj.Id}* deleted.\n"
                                                           + $"*Name:*  {customerObj.Name}\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/customer/{customerObj.Id}")}|click here for details>");
                                break;
                            default:
                                // Any trigger type other than the three above lands here.
                                _formattedData.Add("text", $"{GENERAL_ALERT_EMOJI} Customer Event Triggered: #**{customerObj.Id}**\n"
                                                           + "**Check Order Details for further details**\n"
                                                           + $"<{HttpUtility.UrlPathEncode($"https://portal.shop-admin.example/ucp/customer/{customerObj.Id}")}|click here for details>");
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged and swallowed as in the other branches, so the result is empty.
                    OeCore.LogError($"Parsing [customer] object in Mattermost formatter failed. MsgTmpId: {msgTemplate?.Id}\n {ex.Message} \n {ex.StackTrace}");
                }
            }
        }

        // Empty unless exactly one branch above reached its Add call.
        return _formattedData;
    }
}
