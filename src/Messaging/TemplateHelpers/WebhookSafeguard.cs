/*
 * Builds the payload and HTTP method for a webhook message template. GetWebhookDataAsync first
 * copies from the caller's parameter objects only the keys that belong to the entity type targeted
 * by the template's system-defined workflow definition. If the template's JSON config declares
 * Slack or Mattermost format, that filtered data goes to the matching formatter, whose dictionary
 * is returned. Otherwise the filtered data is converted through GetDictionaryObject.
 * GetWebhookHttpMethod turns the template's title into an HTTP verb, defaulting to POST.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using TorroZo.Common.Messaging;
using TorroZo.Common.Payments;
using TorroZo.Common.Workflows;
using TorroZo.Core.Workflows;

namespace TorroZo.Core.Messaging.TemplateHelpers;

public static class WebhookSafeguard
{
    public static async Task<Dictionary<string, object>> GetWebhookDataAsync
        (this TorroZoMessageTemplate msgTemplate, Dictionary<string, TorroZoMessageVariable> parameterObjects)
    {
        // Starts empty, so if the template, its definition or the type name fails a check, no
        // parameter objects reach the payload.
        Dictionary<string, TorroZoMessageVariable> data = new ();
        // With a null template the lifted comparison is false, and the method skips straight to
        // the config step.
        if (msgTemplate?.AssociatedWorkflowDefinitionId > 0)
        {
            var definition = await WorkflowDefinitionManager.GetDefinitionAsync(msgTemplate.AssociatedWorkflowDefinitionId);
            // Data is copied only when the lookup returned the requested definition and that
            // definition is system-defined.
            if (definition?.Id == msgTemplate.AssociatedWorkflowDefinitionId
                && definition.IsSystemDefined)
            {
                // Equals is called on this value, so a system-defined definition needs a non-null
                // target class name. Each branch below adds every key at most once into a fresh
                // dictionary, so Add cannot collide. parameterObjects must be non-null whenever a
                // branch is reached.
                string mapToTypeName = definition.TargetSystemEntityFullClassName;
                if (mapToTypeName.Equals(typeof(PaymentTransaction).FullName))
                {
                    if (parameterObjects.ContainsKey(TorroZoSystemDefinition.DATA_KEY_ORDER))
                    {
                        data.Add(TorroZoSystemDefinition.DATA_KEY_ORDER,
                            parameterObjects[TorroZoSystemDefinition.DATA_KEY_ORDER]);
                    }

                    if (parameterObjects.ContainsKey(TorroZoSystemDefinition.DATA_KEY_PAYMENT))
                    {
                        data.Add(TorroZoSystemDefinition.DATA_KEY_PAYMENT,
                            parameterObjects[TorroZoSystemDefinition.DATA_KEY_PAYMENT]);
                    }
                }
                else if (mapToTypeName.Equals(typeof(Common.Sales.SalesOrder).FullName))
                {
                    if (parameterObjects.ContainsKey(TorroZoSystemDefinition.DATA_KEY_ORDER))
                    {
                        data.Add(TorroZoSystemDefinition.DATA_KEY_ORDER,
                            parameterObjects[TorroZoSystemDefinition.DATA_KEY_ORDER]);
                    }

                    if (parameterObjects.ContainsKey(TorroZoSystemDefinition.DATA_KEY_SHIPPING_ADDRESS))
                    {
                        data.Add(TorroZoSystemDefinition.DATA_KEY_SHIPPING_ADDRESS,
                            parameterObjects[TorroZoSystemDefinition.DATA_KEY_SHIPPING_ADDRESS]);
                    }

                    if (parameterObjects.ContainsKey(TorroZoSystemDefinition.DATA_KEY_BILLING_ADDRESS))
                    {
                        data.Add(TorroZoSystemDefinition.DATA_KEY_BILLING_ADDRESS,
                            parameterObjects[TorroZoSystemDefinition.DATA_KEY_BILLING_ADDRESS]);
                    }
                }
                else if (mapToTypeName.Equals(typeof(Common.Users.TorroZoUser).FullName))
                {
                    if (parameterObjects.ContainsKey(TorroZoSystemDefinition.DATA_KEY_USER))
                    {
                        data.Add(TorroZoSystemDefinition.DATA_KEY_USER,
                            parameterObjects[TorroZoSystemDefinition.DATA_KEY_USER]);
                    }

                    if (parameterObjects.ContainsKey(TorroZoSystemDefinition.DATA_KEY_USER_CUSTOMER))
                    {
                        data.Add(TorroZoSystemDefinition.DATA_KEY_USER_CUSTOMER,
                            parameterObjects[TorroZoSystemDefinition.DATA_KEY_USER_CUSTOMER]);
                    }
                }
                else if (mapToTypeName.Equals(typeof(Common.Customers.Customer).FullName))
                {
                    if (parameterObjects.ContainsKey(TorroZoSystemDefinition.DATA_KEY_CUSTOMER))
                    {
                        data.Add(TorroZoSystemDefinition.DATA_KEY_CUSTOMER,
                            parameterObjects[TorroZoSystemDefinition.DATA_KEY_CUSTOMER]);
                    }
                }
            }
        }

        // The config is deserialized twice: first to the base type to read MessageFormat, then to
        // the format-specific type.
        if (msgTemplate?.TemplateJsonConfig.IsNotNullOrEmpty() == true)
        {
            var baseConfig = msgTemplate.TemplateJsonConfig.JsonDeserialize<MessageTemplateJsonBaseConfig>();
            if (baseConfig != null)
            {
                // Any format other than Slack or Mattermost falls through to the plain-data
                // return.
                switch (baseConfig.MessageFormat)
                {
                    case TemplateMessageFormat.Slack:
                        return msgTemplate.TemplateJsonConfig.JsonDeserialize<SlackMessageTemplateConfig>()
                            .WrapFormattedData(msgTemplate, data);
                    case TemplateMessageFormat.Mattermost:
                        return msgTemplate.TemplateJsonConfig.JsonDeserialize<MattermostMessageTemplateConfig>()
                            .WrapFormattedData(msgTemplate, data);
                }
            }
        }

        // Reached when there is no config, the config deserializes to null, or the format has no
        // formatter.
        return data.GetDictionaryObject();
    }

    /// <summary>
    /// The verb is the title with leading and trailing '-' removed first, then '_', then
    /// uppercased. For example, "-post_" becomes "POST", but "_-get" becomes "-GET" because the '-'
    /// is exposed only after the '_' trim. A title made only of these characters becomes empty,
    /// which the HttpMethod constructor rejects with an exception. A null template, a non-positive
    /// Id or an empty title gives POST.
    /// </summary>
    public static HttpMethod GetWebhookHttpMethod(this TorroZoMessageTemplate msgTemplate)
    {
        if (msgTemplate is { Id: > 0 }
            && msgTemplate.MessageTitle.IsNotNullOrEmpty())
        {
            return new HttpMethod(msgTemplate.MessageTitle.Trim('-').Trim('_').ToUpper());
        }

        return HttpMethod.Post;
    }
}
