namespace TorroZo.Common.Sites;

/// <summary>A line of a cart, owned by a user or else by a device fingerprint and/or cookie.</summary>
public class CartItem : BaseEntity
{
    public long AccountId { get; set; }
    public long SiteId { get; set; }
    public CartType CartType { get; set; }
    public long UserId { get; set; }
    public string CartFingerprint { get; set; }
    public Guid CookieId { get; set; }
    public long ProductId { get; set; }
    public long ProductVariantId { get; set; }
    public long QuantityMeasureUnitId { get; set; }
    public decimal Quantity { get; set; }
    public decimal UnitPrice { get; set; }
    public Dictionary<long, string> AttributeValues { get; set; }
}
