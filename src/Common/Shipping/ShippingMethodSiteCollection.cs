/*
 * A collection of links between shipping methods and sites; it adds no members to its base.
 */
namespace TorroZo.Common.Shipping;

public class ShippingMethodSiteCollection : BaseEntityCollection<ShippingMethodSite>;
