/*
 * Message kinds, sender kinds, purposes and backend store; Email, Noreply, Unknown and
 * SearchEngine are the zero defaults.
 */
namespace TorroZo.Common.Messaging;

public enum TorroZoMessageType
{
    Email,
    PrintableDocument,
    Webhook,
    SMS

}

public enum TorroZoMessageSenderType
{
    Noreply,
    SysAdmin,
    Customer
}

public enum TorroZoMessagePurpose
{
    Unknown
}

public enum TorroZoMessageBackendStorageType
{
    SearchEngine
}
