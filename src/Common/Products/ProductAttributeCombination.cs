/*
 * A named set of attribute values for one product, with its own SKU, a value checksum and the
 * attribute value ids.
 */
namespace TorroZo.Common.Products;

public class ProductAttributeCombination : BaseEntity
{
    public long ProductId { get; set; }
    public string Name { get; set; }
    public string CombinationSku { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public string CombinationValueChecksum { get; set; }
    public List<long> AttributeValueIds { get; set; } = new();
}
