/*
 * Typed list of webhook payloads, with no members of its own.
 */
namespace TorroZo.Common.Messaging;

public class WebhookPayloadCollection : BaseEntityCollection<WebhookPayload>
{
}
