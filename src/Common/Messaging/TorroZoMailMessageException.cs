/*
 * Exception that carries a dispatch result alongside the usual message.
 */
namespace TorroZo.Common.Messaging;

public class TorroZoMailMessageException : Exception
{
    public TorroZoDispatchResult DispatchResult { get; set; }
}
