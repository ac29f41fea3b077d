/*
 * Message formats a template can target: Slack or Mattermost.
 */
namespace TorroZo.Core.Messaging.TemplateHelpers;

public enum TemplateMessageFormat
{
    Slack,
    Mattermost
}
