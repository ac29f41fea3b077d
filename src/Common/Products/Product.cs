/*
 * A product holds its account, identifiers, descriptions, pricing, stock flags, sort order and the
 * sales channels it is promoted to. It also holds a default variant, with that variant's current
 * and previous tier prices. AssignVariantDetails is the only logic here: it overlays one variant
 * onto the product and keeps the product's own values wherever the variant has none.
 */
namespace TorroZo.Common.Products;

public class Product : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
    public string Sku { get; set; }
    public string Barcode { get; set; }
    public string ShortDescription { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
    public bool IsSpecificationTemplate { get; set; }
    public long SpecificationTemplateEntityId { get; set; }
    public TorroZo.Common.Inventory.ProductMeasureUnit BaseMeasureUnit { get; set; }
    public TierPrice CurrentUnitPrice { get; set; }
    public TierPrice PreviousUnitPrice { get; set; }
    public ProductVariant DefaultVariant { get; set; }
    public int TotalVariants { get; set; }
    public long DefaultStockMeasureUnitId { get; set; }
    public long TaxCategoryId { get; set; }
    public bool StockControlEnabled { get; set; }
    public bool ForceOutOfStock { get; set; }
    public long SortOrder { get; set; }
    public long ProductCategoryId { get; set; }
    public long DefaultPictureFileItemId { get; set; }
    /// <summary>
    /// Starts as an empty list, so it is never null on a new instance.
    /// </summary>
    public List<long> PromotedToSalesChannelIds { get; set; } = new();
    /// <summary>Shows the variant's details on the product: it becomes the default variant, with its prices, tax category and out-of-stock flag.</summary>
    public void AssignVariantDetails(ProductVariant variant)
    {
        // A null variant changes nothing, not even DefaultVariant.
        if (variant == null) return;
        DefaultVariant = variant;
        // A variant with no price keeps the product's price instead of clearing it; the same rule
        // holds on the next line.
        CurrentUnitPrice = variant.CurrentUnitPrice ?? CurrentUnitPrice;
        PreviousUnitPrice = variant.PreviousUnitPrice ?? PreviousUnitPrice;
        // Only a positive variant tax category id replaces the product's; zero leaves the
        // product's value as it is.
        if (variant.TaxCategoryId > 0) TaxCategoryId = variant.TaxCategoryId;
        // The OR can set the flag but never clear it. A product already forced out of stock stays
        // that way even when the variant's flag is false.
        ForceOutOfStock |= variant.ForceOutOfStock;
    }
}
