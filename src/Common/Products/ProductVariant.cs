/*
 * A variant of a product with its own SKU, barcode, tax category, out-of-stock flag, prices and
 * attribute value ids. Product.AssignVariantDetails copies these onto the product. It keeps the
 * product's values where a variant price is null or the tax category id is not positive.
 */
namespace TorroZo.Common.Products;

public class ProductVariant : BaseEntity
{
    public long ProductId { get; set; }
    public string Name { get; set; }
    public string Sku { get; set; }
    public string Barcode { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public string VariantValueChecksum { get; set; }
    public long TaxCategoryId { get; set; }
    public bool ForceOutOfStock { get; set; }
    public TierPrice CurrentUnitPrice { get; set; }
    public TierPrice PreviousUnitPrice { get; set; }
    public List<long> AttributeValueIds { get; set; } = new();
}
