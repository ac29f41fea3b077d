/*
 * A collection of shipping rate groups; it adds no members to its base.
 */
namespace TorroZo.Common.Shipping;

public class ShippingRateGroupCollection : BaseEntityCollection<ShippingRateGroup>;
