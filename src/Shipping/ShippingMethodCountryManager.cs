/*
 * Passes shipping-method country requests straight through to the data-layer country command:
 * querying, creating, deleting, and clearing by shipping-method id. No checks happen here, so
 * callers get the command's results and exceptions unchanged.
 */
using System.Threading.Tasks;
using TorroZo.Common.Boilerplate;
using TorroZo.Common.Shipping;
using TorroZo.Data.Shippings;

namespace TorroZo.Core.Shipping;

public static class ShippingMethodCountryManager
{
    public static async Task<ShippingMethodCountryCollection> GetShippingMethodCountrysAsync(ShippingMethodCountryQuery query)
    {
        return await ShippingMethodCountryCommand.GetShippingMethodCountriesAsync(query);
    }

    public static async Task<ShippingMethodCountry> CreateShippingMethodCountryAsync(ShippingMethodCountry model)
    {
        return await ShippingMethodCountryCommand.CreateShippingMethodCountry(model);
    }

    public static async Task<bool> DeleteShippingMethodCountryAsync(ShippingMethodCountry model)
    {
        return await ShippingMethodCountryCommand.DeleteShippingMethodCountry(model);
    }

    /// <summary>
    /// Takes only the shipping-method id, so which country links are cleared for it is decided
    /// entirely by the command.
    /// </summary>
    public static async Task<bool> ClearShippingMethodCountryAsync(long shippingMethodId)
    {
        return await ShippingMethodCountryCommand.ClearShippingMethodCountryAsync(shippingMethodId);
    }
}
