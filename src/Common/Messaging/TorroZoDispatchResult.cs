/*
 * Holds the server, outcome and UTC time of one delivery attempt, keeping only the exception's
 * message.
 */
namespace TorroZo.Common.Messaging;

/// <summary>One attempt to hand a courier's mail to a receiving server.</summary>
public class TorroZoDispatchResult
{
    public TorroZoDispatchResult() { }

    /// <summary>
    /// Stamps AttemptedOnUtc with the current UTC time; a null exception, as on success, leaves
    /// Error null.
    /// </summary>
    public TorroZoDispatchResult(TorroZoMailServer mailServer, bool isMailDispatchedSuccessful, Exception exception) =>
        (MailServer, IsMailDispatchedSuccessful, Error, AttemptedOnUtc) = (mailServer, isMailDispatchedSuccessful, exception?.Message, DateTime.UtcNow);

    public TorroZoMailServer MailServer { get; set; }
    public bool IsMailDispatchedSuccessful { get; set; }
    public string Error { get; set; }
    public DateTime AttemptedOnUtc { get; set; }
}
