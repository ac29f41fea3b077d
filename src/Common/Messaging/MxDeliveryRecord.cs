namespace TorroZo.Common.Messaging;

/// <summary>The recipients of a courier that its receiving (MX) hosts accept.</summary>
public class MxDeliveryRecord
{
    public List<string> MatchedRecipients { get; set; } = new();
}
