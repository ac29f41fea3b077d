/*
 * A collection of links between shipping methods and locations; it adds no members to its base.
 */
namespace TorroZo.Common.Shipping;

public class ShippingMethodLocationCollection : BaseEntityCollection<ShippingMethodLocation>;
