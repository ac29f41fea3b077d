/*
 * The stages of fulfilment: none, partial and full; NotFulfilled (0) is the default.
 */
namespace TorroZo.Common.Shipping;

public enum ShippingFulfillmentStatus
{
    NotFulfilled,
    PartiallyFulfilled,
    Fulfilled
}
