/*
 * Typed list of message records, with no members of its own.
 */
namespace TorroZo.Common.Messaging;

public class TorroZoMessageCollection : BaseEntityCollection<TorroZoMessage>
{
}
