/*
 * Builds the text of a Mattermost post for a workflow event on a sales order, payment transaction
 * or customer. WrapFormattedData checks the config's format and picks the entity by the template's
 * associated workflow class name. It reads that entity from the variable dictionary under a fixed
 * key and writes one text entry chosen by the stage's trigger type. The result holds a single
 * "text" key, or is empty when nothing matches. Failures while reading the entity or building the
 * text are logged, not thrown.
 */
using System.Web;
using TorroZo.Common.Customers;
using TorroZo.Common.Messaging;
using TorroZo.Common.Payments;
using TorroZo.Common.Sales;
using TorroZo.Common.Workflows;

namespace TorroZo.Core.Messaging.TemplateHelpers;

public static class MattermostMessageTemplateFormatter
{
	/// <summary>
	/// Emoji short codes prefixed to update, delete and fallback messages; add messages put their
	/// own per-entity emoji inline instead.
	/// </summary>
	private static string GENERAL_ALERT_EMOJI = ":speaker:";
	private static string GENERAL_TIP_EMOJI = ":bulb:";
	private static string GENERAL_DELETE_EMOJI = ":no_entry:";

	/// <summary>
	/// msgTemplate is read before any try block, so a null template throws instead of giving an
	/// empty result. data is read only through GetObjectValue with the keys "order", "payment" and
	/// "customer".
	/// </summary>
	public static Dictionary<string, object> WrapFormattedData(this MattermostMessageTemplateConfig config,
		TorroZoMessageTemplate msgTemplate,
		Dictionary<string, TorroZoMessageVariable> data)
	{
		var mattermostFormattedData = new Dictionary<string, object>();
		// The check uses MessageFormat, which MattermostMessageTemplateConfig overrides to return
		// Mattermost. A null config yields the empty dictionary.
		if (config != null &&
		    config.MessageFormat == TemplateMessageFormat.Mattermost)
		{
			// A template with no class name matches none of the types below.
			var mapToTypeName = msgTemplate.AssociatedWorkflowSystemDefinitionFullClassName ?? string.Empty;

			// string.Equals is an ordinal, case-sensitive match against the namespace-qualified
			// type name. Only the first matching branch runs, so at most one "text" entry is ever
			// added.
			if (mapToTypeName.Equals(typeof(SalesOrder).FullName))
			{
				try
				{
					// The as cast gives null when the key holds another type. An Id of 0 or less
					// counts as no order and leaves the dictionary empty.
					var order = data.GetObjectValue("order") as SalesOrder;
					if (order != null && order.Id > 0)
					{
						// Trigger types other than add, update and delete fall to the default
						// case, which sends only the id and the details link.
						switch (msgTemplate.AssociatedWorkflowStageExecutionTriggerType)
						{
							case WorkflowExecutionTriggerType.OnAdd:
								// Each text is built in full before Add, so an exception while
								// formatting any field leaves no "text" key. The ?? fallbacks move
								// on only for null: an empty string prints as is. Shipping is
								// gross cost minus gross discount: tax 1 plus excl 10, minus
								// discount 0.2 plus 2, gives 8.80. N2 uses the current culture's
								// separators.
								mattermostFormattedData.Add("text",
									$":shopping_cart: {order.AccountName} New Order #**{order.Id}** created.\n" +
									$"**Customer:**  {order.CustomerName}\n" +
									$"**Contact:**  {order.CustomerContactFirstName} {order.CustomerContactLastName}\n" +
									$"**Contact number:**  {order.CustomerContactMobileNumber ?? order.CustomerPhoneNumber}\n" +
									$"**Email:**  {order.CustomerContactUserEmail ?? order.CustomerContactEmail ?? order.CustomerEmail}\n" +
									$"**Order Sub Total:**  {order.CurrencyDisplay} {order.ItemsSubtotalExclTax:N2}\n" +
									$"**Shipping Cost:**  {order.CurrencyDisplay} {((order.ShippingCostTax + order.ShippingCostExclTax) - (order.ShippingCostDiscountTax + order.ShippingCostDiscountExclTax)):N2}\n" +
									$"**TOTAL:** {order.CurrencyDisplay} {order.OrderTotal:N2}\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/sales/order/{order.Id}")}|click here for details>");
								break;

							case WorkflowExecutionTriggerType.OnUpdate:
								mattermostFormattedData.Add("text",
									$"{GENERAL_TIP_EMOJI} {order.AccountName} Order #**{order.Id}** updated.\n" +
									$"**Customer:**  {order.CustomerName}\n" +
									$"**Contact:**  {order.CustomerContactFirstName} {order.CustomerContactLastName}\n" +
									$"**Contact number:**  {order.CustomerContactMobileNumber ?? order.CustomerPhoneNumber}\n" +
									$"**Email:**  {order.CustomerContactUserEmail ?? order.CustomerContactEmail ?? order.CustomerEmail}\n" +
									$"**Order Sub Total:**  {order.CurrencyDisplay} {order.ItemsSubtotalExclTax:N2}\n" +
									$"**Shipping Cost:**  {order.CurrencyDisplay} {((order.ShippingCostTax + order.ShippingCostExclTax) - (order.ShippingCostDiscountTax + order.ShippingCostDiscountExclTax)):N2}\n" +
									$"**TOTAL:** {order.CurrencyDisplay} {order.OrderTotal:N2}\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/sales/order/{order.Id}")}|click here for details>");
								break;

							case WorkflowExecutionTriggerType.OnDelete:
								mattermostFormattedData.Add("text",
									$"{GENERAL_DELETE_EMOJI} {order.AccountName} Order #**{order.Id}** deleted.\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/sales/order/{order.Id}")}|click here for details>");
								break;

							default:
								mattermostFormattedData.Add("text",
									$"{GENERAL_ALERT_EMOJI} {order.AccountName} Order Event Triggered: #**{order.Id}**\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/sales/order/{order.Id}")}|click here for details>");
								break;
						}
					}
				}
				catch (Exception ex)
				{
					// The error is logged with the template id and stack trace and not rethrown.
					// The caller still gets the dictionary, empty because the failing Add never
					// ran.
					OeCore.LogError(
						$"Parsing [order] object in Mattermost formatter failed. MsgTmpId: {msgTemplate?.Id}\n {ex.Message} \n {ex.StackTrace}");
				}
			}
			else if (mapToTypeName.Equals(typeof(PaymentTransaction).FullName))
			{
				try
				{
					// Payments follow the same Id check and trigger switch as orders and show
					// status and amount with the payment's three-letter currency code.
					var payment = data.GetObjectValue("payment") as PaymentTransaction;
					if (payment != null && payment.Id > 0)
					{
						switch (msgTemplate.AssociatedWorkflowStageExecutionTriggerType)
						{
							case WorkflowExecutionTriggerType.OnAdd:
								mattermostFormattedData.Add("text",
									$":money_with_wings: {payment.AccountName} New Payment Transaction #**{payment.Id}** created.\n" +
									$"**Status:** {payment.PaymentStatus.ToString()}\n" +
									$"**TOTAL:** {payment.CurrencyThreeLetterCode} {payment.Amount:N2}\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/payment/{payment.Id}")}|click here for details>");
								break;

							case WorkflowExecutionTriggerType.OnUpdate:
								mattermostFormattedData.Add("text",
									$"{GENERAL_TIP_EMOJI} {payment.AccountName} Payment Transaction #**{payment.Id}** updated.\n" +
									$"**Status:** {payment.PaymentStatus.ToString()}\n" +
									$"**TOTAL:** {payment.CurrencyThreeLetterCode} {payment.Amount:N2}\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/payment/{payment.Id}")}|click here for details>");
								break;

							case WorkflowExecutionTriggerType.OnDelete:
								mattermostFormattedData.Add("text",
									$"{GENERAL_DELETE_EMOJI} {payment.AccountName}  Payment Transaction #**{payment.Id}** deleted.\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/payment/{payment.Id}")}|click here for details>");
								break;

							default:
								mattermostFormattedData.Add("text",
									$"{GENERAL_ALERT_EMOJI} {payment.AccountName} Payment Transaction Event Triggered: #**{payment.Id}**\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/payment/{payment.Id}")}|click here for details>");
								break;
						}
					}
				}
				catch (Exception ex)
				{
					OeCore.LogError(
						$"Parsing [paymentTransaction] object in Mattermost formatter failed. MsgTmpId: {msgTemplate?.Id}\n {ex.Message} \n {ex.StackTrace}");
				}
			}
			else if (mapToTypeName.Equals(typeof(Customer).FullName))
			{
				try
				{
					// Customer texts use the owner account name, and unlike orders and payments
					// they keep the customer name on delete.
					var customer = data.GetObjectValue("customer") as Customer;
					if (customer != null && customer.Id > 0)
					{
						switch (msgTemplate.AssociatedWorkflowStageExecutionTriggerType)
						{
							case WorkflowExecutionTriggerType.OnAdd:
								mattermostFormattedData.Add("text",
									$":business_suit_levitating: {customer.OwnerAccountName} New Customer *{customer.Id}* created.\n" +
									$"*Name:*  {customer.Name}\n" +
									$"*Country:*  {customer.Country}\n" +
									$"*Office phone:*  {customer.OfficePhone}\n" +
									$"*Email:*  {customer.PrimaryEmail}\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/customer/{customer.Id}")}|click here for details>");
								break;

							case WorkflowExecutionTriggerType.OnUpdate:
								mattermostFormattedData.Add("text",
									$"{GENERAL_TIP_EMOJI} {customer.OwnerAccountName} Customer *{customer.Id}* updated.\n" +
									$"*Name:*  {customer.Name}\n" +
									$"*Country:*  {customer.Country}\n" +
									$"*Office phone:*  {customer.OfficePhone}\n" +
									$"*Email:*  {customer.PrimaryEmail}\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/customer/{customer.Id}")}|click here for details>");
								break;

							case WorkflowExecutionTriggerType.OnDelete:
								mattermostFormattedData.Add("text",
									$"{GENERAL_DELETE_EMOJI} {customer.OwnerAccountName} Customer *{customer.Id}* deleted.\n" +
									$"*Name:*  {customer.Name}\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/customer/{customer.Id}")}|click here for details>");
								break;

							default:
								mattermostFormattedData.Add("text",
									$"{GENERAL_ALERT_EMOJI} {customer.OwnerAccountName} Customer Event Triggered: #**{customer.Id}**\n" +
									$"<{HttpUtility.UrlPathEncode($"https://console.shopdesk.example/ucp/customer/{customer.Id}")}|click here for details>");
								break;
						}
					}
				}
				catch (Exception ex)
				{
					OeCore.LogError(
						$"Parsing [customer] object in Mattermost formatter failed. MsgTmpId: {msgTemplate?.Id}\n {ex.Message} \n {ex.StackTrace}");
				}
			}
		}

		// Reached on every path that doesn't throw. The dictionary is empty whenever no branch
		// added text.
		return mattermostFormattedData;
	}
}
