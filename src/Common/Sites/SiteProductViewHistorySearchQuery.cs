/*
 * Filters for an account's product views: the user, the device fingerprint and a UTC time window.
 */
namespace TorroZo.Common.Sites;

public class SiteProductViewHistorySearchQuery
{
    public long AccountId { get; set; }
    public long UserId { get; set; }
    public string ClientFingerprint { get; set; }
    public DateTime ViewHistoryFromUtc { get; set; }
    public DateTime ViewHistoryToUtc { get; set; }
}
