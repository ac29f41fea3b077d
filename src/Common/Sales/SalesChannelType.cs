/*
 * Kinds of sales channel; an unset value is NotDefined (0).
 */
namespace TorroZo.Common.Sales;

public enum SalesChannelType
{
    NotDefined = 0,
    InternetRetail = 1,
    Marketplace = 2,
    PointOfSale = 3,
    Wholesale = 4,
    Promoter = 5
}
