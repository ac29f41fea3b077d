/*
 * Base for JSON template settings, with an overridable, settable MessageFormat.
 */
using TorroZo.Common.Messaging;

namespace TorroZo.Core.Messaging.TemplateHelpers;

public class MessageTemplateJsonBaseConfig
{
	public virtual TemplateMessageFormat MessageFormat {
		get;
		set;
	}
}
