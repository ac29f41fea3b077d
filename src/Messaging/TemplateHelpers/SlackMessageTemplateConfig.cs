/*
 * Slack template settings with text and a markdown flag; MessageFormat always returns Slack.
 */
using TorroZo.Common.Messaging;

namespace TorroZo.Core.Messaging.TemplateHelpers;

public class SlackMessageTemplateConfig:MessageTemplateJsonBaseConfig
{
	public override TemplateMessageFormat MessageFormat => TemplateMessageFormat.Slack;
	public string Text {
		get;
		set;
	}

	public bool IsMarkdown {
		get;
		set;
	}
}
