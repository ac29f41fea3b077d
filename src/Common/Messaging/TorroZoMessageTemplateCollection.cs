/*
 * Typed list of message templates, with no members of its own.
 */
namespace TorroZo.Common.Messaging;

public class TorroZoMessageTemplateCollection : BaseEntityCollection<TorroZoMessageTemplate>
{
}
