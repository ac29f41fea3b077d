/*
 * A collection of links between shipping methods and countries; it adds no members to its base.
 */
namespace TorroZo.Common.Shipping;

public class ShippingMethodCountryCollection : BaseEntityCollection<ShippingMethodCountry>;
