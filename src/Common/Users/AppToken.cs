namespace TorroZo.Common.Users;

public class AppToken : BaseEntity
{
    public long AppClientId { get; set; }
    /// <summary>The client id (string) of the application the token was issued to.</summary>
    public string ClientId { get; set; }
    public long AuthorizationId { get; set; }
    public string Subject { get; set; }
    public string TokenStatus { get; set; }
    public AppTokenType TokenType { get; set; }
    public string Payload { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime ExpiresOnUtc { get; set; }
}
