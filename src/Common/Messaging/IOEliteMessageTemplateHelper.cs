using TorroZo.Common.Workflows;

namespace TorroZo.Common.Messaging;

/// <summary>What workflows read of a message template helper: the event, its scope and the variables.</summary>
public interface IOEliteMessageTemplateHelper
{
    WorkflowExecutionTriggerType TriggerType { get; }
    string EntityFullClassName { get; }
    long OwnerAccountId { get; }
    long CustomEntityId { get; }
    long OperatorUserId { get; }
    long SiteId { get; }
    long SalesChannelId { get; }
    long SystemEntityRecordId { get; }
    long CustomEntityRecordId { get; }
    Dictionary<string, TorroZoMessageVariable> GenerateInput(Dictionary<string, TorroZoMessageVariable> existingInputObj = null);
}
