namespace TorroZo.Common.Messaging;

/// <summary>A courier with the parts of its message that templates show (the spam report).</summary>
public class TorroZoMailMessageCourierWithMessageDetails : TorroZoMailMessageCourier
{
    public string FromAddress { get; set; }
    public string Subject { get; set; }
    public string HtmlBody { get; set; }
    public string TextBody { get; set; }
}
