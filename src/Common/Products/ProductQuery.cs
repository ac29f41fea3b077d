/*
 * Paged product search by account and name keywords; Status is nullable, so a query may leave it
 * unset.
 */
namespace TorroZo.Common.Products;

public class ProductQuery
{
    public bool UniqueProductOrVariantSearch { get; set; }
    public string NameKeywords { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public long AccountId { get; set; }
    public EntityStatus? Status { get; set; }
}
