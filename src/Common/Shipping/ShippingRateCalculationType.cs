/*
 * The ways a shipping rate can be calculated; NotDefined (0) is the value of an unset field.
 */
namespace TorroZo.Common.Shipping;

public enum ShippingRateCalculationType
{
    NotDefined = 0,
    Calculated = 1,
    FixedWithAllOrder = 2,
    PercentageWithAllOrder = 3,
    FixedPercentageOrOrder = 4,
    FixedWithQuantity = 5,
    Dimensional = 6,
    Weight = 7
}
