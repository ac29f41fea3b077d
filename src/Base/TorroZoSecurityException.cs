/*
 * Platform exception for security failures, optionally carrying a log event id and name.
 */
namespace TorroZo.Common;

public class TorroZoSecurityException : TorroZoException
{
    public TorroZoSecurityException(string message) : base(message) { }
    public TorroZoSecurityException(string message, int eventId, string eventName) : base(message, eventId, eventName) { }
}
