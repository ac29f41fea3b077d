/*
 * Looks up criteria by account, promotion, product or variant, with the item quantity and order
 * value they are checked against.
 */
namespace TorroZo.Common.Promotions;

public class PromotionCriterionFilter
{
    public long AccountId { get; set; }
    public long PromotionId { get; set; }
    public long AssociatedProductId { get; set; }
    public long AssociatedProductVariantId { get; set; }
    public decimal ItemOrderQuantity { get; set; }
    public decimal OrderValue { get; set; }
}
