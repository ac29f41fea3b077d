/*
 * An account's product category, linked by id to a parent category, with a sort order.
 */
namespace TorroZo.Common.Products;

public class ProductCategory : BaseEntity
{
    public long AccountId { get; set; }
    public long ParentCategoryId { get; set; }
    public string Name { get; set; }
    public int SortOrder { get; set; }
}
