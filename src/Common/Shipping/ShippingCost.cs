/*
 * A shipping cost, given as an amount excluding tax plus its tax.
 */
namespace TorroZo.Common.Shipping;

public class ShippingCost
{
    public decimal TotalExclTax { get; set; }
    public decimal Tax { get; set; }
}
