/*
 * Paged search for pictures by product, variant or associated file item.
 */
namespace TorroZo.Common.Products;

public class ProductPictureSearchQuery
{
    public long ProductId { get; set; }
    public long ProductVariantId { get; set; }
    public long AssociatedFileItemId { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}
