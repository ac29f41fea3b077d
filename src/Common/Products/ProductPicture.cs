/*
 * A picture for a product and possibly one variant, pointing at a stored file item, with sort
 * order and default and public flags.
 */
namespace TorroZo.Common.Products;

public class ProductPicture : BaseEntity
{
    public long ProductId { get; set; }
    public long ProductVariantId { get; set; }
    public long AccountId { get; set; }
    public long FileItemId { get; set; }
    public int SortOrder { get; set; }
    public bool IsDefaultPicture { get; set; }
    public bool IsPublic { get; set; }
}
