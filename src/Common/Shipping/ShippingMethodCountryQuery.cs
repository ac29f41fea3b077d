/*
 * Looks up links between methods and countries by method id, country id or both.
 */
namespace TorroZo.Common.Shipping;

/// <summary>0 filters nothing.</summary>
public class ShippingMethodCountryQuery
{
    public long ShippingMethodId { get; set; }
    public long CountryId { get; set; }
}
