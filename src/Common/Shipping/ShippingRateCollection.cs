/*
 * A collection of shipping rates; it adds no members to its base.
 */
namespace TorroZo.Common.Shipping;

public class ShippingRateCollection : BaseEntityCollection<ShippingRate>;
