/*
 * Typed list of message sender records, with no members of its own.
 */
namespace TorroZo.Common.Messaging;

public class TorroZoMessageSenderCollection : BaseEntityCollection<TorroZoMessageSender>
{
}
