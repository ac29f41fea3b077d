/*
 * A webhook payload carries exactly the fields of a message record.
 */
namespace TorroZo.Common.Messaging;

public class WebhookPayload : TorroZoMessage
{
}
