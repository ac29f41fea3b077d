/*
 * Holds an empty WebhookManager class and a static helper that fetches one page of Webhook-type
 * messages linked to a given job through MessageManager.
 */
using System.Collections.Immutable;
using TorroZo.Common.Messaging;
using TorroZo.Core.Messaging;

namespace TorroZo;

public class WebhookManager
{
}

public static class WebhookPayloadManager
{
    public static Task<WebhookPayloadCollection>
        GetPayloadsAsync(int pageIndex, int pageSize, long associatedJobId)
        => MessageManager.GetMessagesAsync<WebhookPayload, WebhookPayloadCollection>(
            pageIndex, pageSize, TorroZoMessageType.Webhook, 0, 0, null, associatedJobId);

}
