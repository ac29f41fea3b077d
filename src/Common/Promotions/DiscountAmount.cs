/*
 * A discount split into its amount excluding tax and its tax part.
 */
namespace TorroZo.Common.Promotions;

public class DiscountAmount
{
    public decimal AmountExclTax { get; set; }
    public decimal AmountTax { get; set; }
}
