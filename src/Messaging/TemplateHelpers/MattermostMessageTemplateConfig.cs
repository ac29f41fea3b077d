/*
 * Mattermost post settings: MessageFormat always returns Mattermost, and the channel, username and
 * icon values are plain strings.
 */
using TorroZo.Common.Messaging;

namespace TorroZo.Core.Messaging.TemplateHelpers;

public class MattermostMessageTemplateConfig: MessageTemplateJsonBaseConfig
{
	public override TemplateMessageFormat MessageFormat => TemplateMessageFormat.Mattermost;
	public string Channel {
		get;
		set;
	}

	public string Username {
		get;
		set;
	}

	public string IconUrl {
		get;
		set;
	}

	public string IconEmoji {
		get;
		set;
	}
}
