/*
 * Per product, site and sales channel: view count, order count, order value and last update time.
 */
namespace TorroZo.Common.Products;

public class ProductPerformance : BaseEntity
{
    public long ProductId { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
    public long ViewCount { get; set; }
    public long OrderCount { get; set; }
    public decimal OrderValue { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
}
