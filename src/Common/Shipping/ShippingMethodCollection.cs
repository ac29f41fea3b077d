/*
 * A collection of shipping methods; it adds no members to its base.
 */
namespace TorroZo.Common.Shipping;

public class ShippingMethodCollection : BaseEntityCollection<ShippingMethod>;
