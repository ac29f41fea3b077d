namespace TorroZo.Common.Sites;

/// <summary>One view of a product, by a user, a cookie or a device fingerprint.</summary>
public class OSiteProductViewHistory : BaseEntity
{
    public long AccountId { get; set; }
    public long ProductId { get; set; }
    public long UserId { get; set; }
    public string CookieId { get; set; }
    public string ClientFingerprint { get; set; }
    public DateTime ViewedOnUtc { get; set; }
}
