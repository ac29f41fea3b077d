/*
 * Account, product and price group ids for a sourcing import.
 */
namespace TorroZo.Common.Products;

public class ProductSourcingImportParam
{
    public long AccountId { get; set; }
    public long ProductId { get; set; }
    public long PriceGroupId { get; set; }
}
