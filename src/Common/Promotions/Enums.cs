/*
 * Kinds of promotion, kinds of discount and promotion code search modes. OrderTotal and
 * ShippingCost have the same values as OrderTotalDiscount and FreeShipping, so each pair stores
 * and compares as equal.
 */
namespace TorroZo.Common.Promotions;

public enum PromotionType
{
    NotDefined = 0,
    GiftCardOrVoucher = 1,
    ProductsMix = 2,
    OrderTotalDiscount = 3,
    OrderTotal = OrderTotalDiscount,
    FreeShipping = 4,
    ShippingCost = FreeShipping,
    ApplyToAProduct = 5
}

public enum DiscountType
{
    FixedValue = 0,
    Percentage = 1,
    Custom = 2,
    AllTimeFixedPrice = 3
}

/// <summary>Which codes a search returns: Active = valid now.</summary>
public enum PromotionCodeSta
{
    Any = 0,
    Active = 1
}
