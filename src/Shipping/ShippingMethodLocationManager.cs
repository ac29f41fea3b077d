/*
 * Lists shipping-method locations through the location command, while its create, delete and clear
 * methods forward to the same country command used for shipping-method countries and work on
 * ShippingMethodCountry models. Each method awaits the command and returns its result with no
 * checks or changes.
 */
using System.Threading.Tasks;
using TorroZo.Common.Boilerplate;
using TorroZo.Common.Shipping;
using TorroZo.Data.Shippings;

namespace TorroZo.Core.Shipping;

public static class ShippingMethodLocationManager
{
    public static async Task<ShippingMethodLocationCollection> GetShippingMethodLocationsAsync(ShippingMethodLocationQuery query)
    {
        return await ShippingMethodLocationCommand.GetShippingMethodLocationsAsync(query);
    }

    public static async Task<ShippingMethodCountry> CreateShippingMethodCountryAsync(ShippingMethodCountry model)
    {
        return await ShippingMethodCountryCommand.CreateShippingMethodCountry(model);
    }

    public static async Task<bool> DeleteShippingMethodCountryAsync(ShippingMethodCountry model)
    {
        return await ShippingMethodCountryCommand.DeleteShippingMethodCountry(model);
    }

    public static async Task<bool> ClearShippingMethodCountryAsync(long shippingMethodId)
    {
        return await ShippingMethodCountryCommand.ClearShippingMethodCountryAsync(shippingMethodId);
    }
}
