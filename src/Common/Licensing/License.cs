namespace TorroZo.Common.Licensing;

public class License : BaseEntity
{
    public long OwnerAccountId { get; set; }
    public long AssociatedProductId { get; set; }
    public long AssociatedProductVariantId { get; set; }
    public string Name { get; set; }
    public string SysIdentifier { get; set; }
    /// <summary>Days from one renewal to the next; 0 never renews.</summary>
    public int RenewalPeriodDays { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
