/*
 * Typed list of mail message courier records, with no members of its own.
 */
namespace TorroZo.Common.Messaging;

public class TorroZoMailMessageCourierCollection : BaseEntityCollection<TorroZoMailMessageCourier>;
