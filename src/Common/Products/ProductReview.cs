/*
 * A user's star rating and comment on a product, scoped to a site and sales channel, with creation
 * time.
 */
namespace TorroZo.Common.Products;

public class ProductReview : BaseEntity
{
    public long ProductId { get; set; }
    public long ReviewedByUserId { get; set; }
    public long SiteId { get; set; }
    public long SalesChannelId { get; set; }
    public int Stars { get; set; }
    public string Comment { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
