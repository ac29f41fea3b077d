/*
 * Paged variant search by product, account, barcode or SKU, and any of several statuses, with an
 * option to skip the cache.
 */
namespace TorroZo.Common.Products;

public class ProductVariantQuery
{
    public long ProductId { get; set; }
    public long AccountId { get; set; }
    public string BarcodeOrSku { get; set; }
    public EntityStatus[] Statuses { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public bool SkipCache { get; set; }
}
