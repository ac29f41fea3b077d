/*
 * Typed list of mail server records, with no members of its own.
 */
namespace TorroZo.Common.Messaging;

public class TorroZoMailServerCollection : BaseEntityCollection<TorroZoMailServer>;
