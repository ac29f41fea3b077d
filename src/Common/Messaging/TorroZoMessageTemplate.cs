/*
 * A message template is scoped to an account, site and sales channel. It holds the title and
 * content, a delimited recipient string, sender details and links to the workflow that uses it.
 * Its static splitter is internal, and TorroZoMessage calls it too, so both types parse recipient
 * strings the same way.
 */
using Newtonsoft.Json;
using TorroZo.Common.Workflows;

namespace TorroZo.Common.Messaging;

public class TorroZoMessageTemplate : BaseEntity
{
    public long AccountId { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
    public string Name { get; set; }
    public TorroZoMessageType MessageType { get; set; }
    public string MessageTitle { get; set; }
    public string MessageContent { get; set; }
    public string RecipientAddressesInString { get; set; }
    /// <summary>
    /// Marked JsonIgnore, so it is never serialized and is recomputed on each read.
    /// </summary>
    [JsonIgnore] public List<string> RecipientAddresses => SplitAddresses(RecipientAddressesInString);
    public bool IsDocument { get; set; }
    public bool IndividualMessageToRecipient { get; set; }
    public string TemplateJsonConfig { get; set; }
    public string MessageSenderAddress { get; set; }
    public string MessageSenderName { get; set; }
    public TorroZoMessageSenderType MessageSenderType { get; set; }
    public long AssociatedWorkflowTaskId { get; set; }
    public long AssociatedWorkflowDefinitionId { get; set; }
    public string SystemDefinedActionId { get; set; }
    public string AssociatedWorkflowSystemDefinitionFullClassName { get; set; }
    public WorkflowExecutionTriggerType AssociatedWorkflowStageExecutionTriggerType { get; set; }

    /// <summary>
    /// Splits on both ';' and ',', trims each part and drops empty parts. For example, "a; b,,c"
    /// gives ["a","b","c"]. A null string, or one such as " ; " that leaves no parts, gives null
    /// rather than an empty list.
    /// </summary>
    internal static List<string> SplitAddresses(string addresses) =>
        addresses?.Split([';', ','], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries) is { Length: > 0 } list
            ? list.ToList()
            : null;
}
