/*
 * Checks ids, account and name before passing shipping method work to ShippingMethodCommand, and
 * returns an empty collection, null or false without calling it when a check fails. The listing
 * path can geocode a shipping postcode into address locations at up to four levels and keep the
 * most specific one found. It sends that location, plus any explicit location, to the data query.
 * When an account-wide listing with no status filter, or with just Active and Draft, comes back
 * empty and has no country or site filter, a translated "Default Shipping" method can be created
 * and returned. Batch association picks one target by priority and falls back to the current
 * listing when nothing was associated.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TorroZo.Common.Addresses;
using TorroZo.Common.Directory;
using TorroZo.Common.Shipping;
using TorroZo.Core.Addresses;
using TorroZo.Core.Countries;
using TorroZo.Data.Shippings;
using TorroZo.Restme.GoogleUtils;
using TorroZo.Restme.GoogleUtils.Models;

#endregion

namespace TorroZo.Core.Shippings;

/// <summary>
/// Every member is static, so no state is kept between calls.
/// </summary>
public class ShippingMethodManager
{

    public static Task<ShippingMethodCollection> GetShippingMethodsAsync(ShippingMethodAssociationData request,
        bool createDefault = true)
    {
        // A null request makes the lifted comparison false, so a null request and a non-positive
        // account both yield an empty collection without any data call.
        if (request?.AccountId > 0)
        {
            // SalesChannelId from the request is not forwarded, so a sales channel set on the
            // request does not narrow this listing.
            return GetShippingMethodsAsync(request.AccountId,
                request.Statuses,
                request.CountryId,
                request.SiteId,
                request.AddressLocationId,
                request.ShippingPostcode,
                createDefault,
                request.SkipCache);
        }

        return Task.FromResult(new ShippingMethodCollection());
    }

    public static Task<ShippingMethod> CreateShippingMethodAsync(ShippingMethod method)
    {
        // A positive AccountId already implies a non-null method; a method with no name is not
        // created and yields a null result.
        if (method?.AccountId > 0 && method is not null && method.Name.IsNotNullOrEmpty())
        {
            return ShippingMethodCommand.CreateShippingMethodAsync(method);
        }

        return Task.FromResult<ShippingMethod>(null);
    }

    public static Task<ShippingMethod> GetShippingMethodAsync(long methodId)
    {
        if (methodId <= 0)
        {
            return Task.FromResult<ShippingMethod>(null);
        }

        return ShippingMethodCommand.GetShippingMethodAsync(methodId);
    }

    public static Task<ShippingMethod> UpdateShippingMethodAsync(ShippingMethod method)
    {
        // Unlike create, update also needs an existing positive Id.
        if (method is not null && method.Id > 0 && method.AccountId > 0 && method.Name.IsNotNullOrEmpty())
        {
            return ShippingMethodCommand.UpdateShippingMethodAsync(method);
        }

        return Task.FromResult<ShippingMethod>(null);
    }

    public static Task<bool> DeleteShippingMethodAsync(long methodId)
    {
        if (methodId > 0)
        {
            return ShippingMethodCommand.DeleteShippingMethodAsync(methodId);
        }

        return Task.FromResult(false);
    }

    /// <summary>
    /// Every filter is optional: zero ids and a null postcode or statuses skip that part of the
    /// lookup.
    /// </summary>
    private static async Task<ShippingMethodCollection> GetShippingMethodsAsync(long accountId,
        EntityStatus[] statuses = null,
        long countryId = 0,
        long siteId = 0,
        long locationId = 0,
        string shippingPostcode = null,
        bool createDefault = true,
        bool skipCache = false)
    {
        if (accountId <= 0)
        {
            return new ShippingMethodCollection();
        }

        // The names start empty so the all-empty check below sees missing geocode fields as
        // absent; the location variables stay null when their level is not found, so the
        // most-specific selection falls through to the next level.
        var countryLv0 = string.Empty;
        var countryLv1 = string.Empty;
        var countryLv2 = string.Empty;
        var countryTown = string.Empty;
        AddressLocation countryLv0Address = null;
        AddressLocation countryLv1Address = null;
        AddressLocation countryLv2Address = null;
        AddressLocation countryTownAddress = null;

        var locationsToSearch = new List<AddressLocation>();
        // An explicit location id counts only if it resolves to a stored record with a positive
        // id.
        if (locationId > 0)
        {
            var addressLocation = await AddressLocationManager.GetAddressLocationAsync(locationId);
            if (addressLocation is not null && addressLocation.Id > 0)
            {
                locationsToSearch.Add(addressLocation);
            }
        }

        if (shippingPostcode.IsNotNullOrEmpty())
        {
            // fetch postcode to breakdown
            try
            {
                // The country matching countryId is appended to the postcode to narrow the geocode
                // query; with postcode " AB1 2CD " and a country named "Exampleland" the query is
                // "AB1 2CD, Exampleland". With no matching country it ends in ", ".
                var country = (await CountryManager.GetAllCountriesInSystemAsync())
                    ?.FirstOrDefault(item => item.Id == countryId);

                var geoAreaResponse =
                    await GeocodingUtils.GetGeoAddressAsync(OeCore.Instance.GoogleMapApiKey,
                        shippingPostcode.Trim() + ", " + country?.Name);
                // The system country name wins over the geocoded one and scopes every location
                // lookup below.
                var countryName = country?.Name ?? geoAreaResponse?.CountryFullName;

                if (geoAreaResponse is not null)
                {
                    countryLv0 = geoAreaResponse.CountryFullName;
                    countryLv1 = geoAreaResponse.RegionStateFullName;
                    countryLv2 = geoAreaResponse.CountyProvinceFullName;
                    countryTown = geoAreaResponse.TownCityFullName;
                    if (countryLv0.IsNotNullOrEmpty())
                    {
                        // The country level is looked up without a level argument; region, county
                        // and town pass 1, 2 and 3, and the town lookup accepts the first of
                        // several matches.
                        countryLv0Address =
                            await AddressLocationManager.FindAddressLocationAsync(countryLv0, countryName);
                    }

                    if (countryLv1.IsNotNullOrEmpty())
                    {
                        countryLv1Address =
                            await AddressLocationManager.FindAddressLocationAsync(countryLv1, countryName, 1);
                    }

                    if (countryLv2.IsNotNullOrEmpty())
                    {
                        countryLv2Address =
                            await AddressLocationManager.FindAddressLocationAsync(countryLv2, countryName, 2);
                    }

                    if (countryTown.IsNotNullOrEmpty())
                    {
                        countryTownAddress =
                            await AddressLocationManager.FindAddressLocationAsync(countryTown, countryName, 3,
                                getFirstIfMoreThanOne: true);
                    }

                    // A response whose four names are all empty triggers a second query using the
                    // trimmed postcode alone. A null response does not trigger it.
                    if (countryLv0.IsNullOrEmpty() && countryLv1.IsNullOrEmpty() && countryLv2.IsNullOrEmpty() &&
                        countryTown.IsNullOrEmpty())
                    {
                        geoAreaResponse =
                            await GeocodingUtils.GetGeoAddressAsync(OeCore.Instance.GoogleMapApiKey,
                                shippingPostcode.Trim() ?? "");
                        // The second response fills the country name only if neither the system
                        // country nor the first response supplied one.
                        if (countryName.IsNullOrEmpty())
                        {
                            countryName = country?.Name ?? geoAreaResponse?.CountryFullName;
                        }

                        if (geoAreaResponse is not null)
                        {
                            countryLv0 = geoAreaResponse.CountryFullName;
                            countryLv1 = geoAreaResponse.RegionStateFullName;
                            countryLv2 = geoAreaResponse.CountyProvinceFullName;
                            countryTown = geoAreaResponse.TownCityFullName;
                            if (countryLv0.IsNotNullOrEmpty())
                            {
                                countryLv0Address =
                                    await AddressLocationManager.FindAddressLocationAsync(countryLv0, countryName);
                            }

                            if (countryLv1.IsNotNullOrEmpty())
                            {
                                countryLv1Address =
                                    await AddressLocationManager.FindAddressLocationAsync(countryLv1, countryName, 1);
                            }

                            if (countryLv2.IsNotNullOrEmpty())
                            {
                                countryLv2Address =
                                    await AddressLocationManager.FindAddressLocationAsync(countryLv2, countryName, 2);
                            }

                            if (countryTown.IsNotNullOrEmpty())
                            {
                                countryTownAddress =
                                    await AddressLocationManager.FindAddressLocationAsync(countryTown, countryName, 3,
                                        getFirstIfMoreThanOne: true);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure in the country list, geocoding or location lookups is only logged,
                // and whatever levels were resolved before the exception are still used below.
                OeCore.LogWarning(
                    $"Failed calculating address location Id after query of country [{countryId}], site [{siteId}], postcode of [{shippingPostcode}]: {e.Message}",
                    e);
            }

            // Only the most specific resolved level is added: town, then county, then region, then
            // country. If the town has no id but the county resolves to id 42, location 42 is
            // searched.
            if (countryTownAddress?.Id > 0)
            {
                locationsToSearch.Add(countryTownAddress);
            }
            else if (countryLv2Address?.Id > 0)
            {
                locationsToSearch.Add(countryLv2Address);
            }
            else if (countryLv1Address?.Id > 0)
            {
                locationsToSearch.Add(countryLv1Address);
            }
            else if (countryLv0Address?.Id > 0)
            {
                locationsToSearch.Add(countryLv0Address);
            }
        }

        // The search list holds up to two locations, the explicit one and the postcode one, and is
        // empty when neither resolved.
        var dbResult =
            await ShippingMethodCommand.GetShippingMethodsAsync(accountId,
                statuses,
                countryId,
                siteId,
                locationsToSearch,
                skipCache: skipCache);
        var hasStatuses = statuses?.Length > 0;
        // Active and Draft together count as the default status set. [Active, Draft] gives true;
        // [Active] alone gives false, so an empty result is returned as is.
        var isActiveStatuses = !hasStatuses || (
            hasStatuses == true && statuses.Length == 2 &&
            statuses.Contains(EntityStatus.Active) &&
            statuses.Contains(EntityStatus.Draft));
        // The query result, possibly null or empty, is returned unchanged when it has rows, uses
        // another status set, or has a country or site filter. A location filter alone does not
        // stop default creation.
        if (dbResult?.Count > 0 || !isActiveStatuses || countryId > 0 || siteId > 0)
        {
            return dbResult;
        }

        if (createDefault)
        {
            // The default goes through the public create method, so it gets the same account and
            // name checks; its name is translated for the account.
            var defaultResult =
                await CreateShippingMethodAsync(new ShippingMethod
                {
                    AccountId = accountId,
                    Name = await OePresetDataTranslator.TranslateAsync("Default Shipping", accountId),
                    RateCalculationType = ShippingRateCalculationType.Calculated,
                    Status = EntityStatus.Active
                });
            // A failed creation, null or without a positive Id, gives an empty collection rather
            // than null.
            return defaultResult is not null && defaultResult.Id > 0
                ? new ShippingMethodCollection { defaultResult }
                : new ShippingMethodCollection();
        }

        return new ShippingMethodCollection();
    }

    /// <summary>
    /// The arguments are passed through unchecked, unlike the other entry points.
    /// </summary>
    public static Task<ShippingMethodCollection> GetEligibleShippingMethodsAsync(string shippingPostcode,
        long accountId,
        long countryId = 0,
        long siteId = 0,
        long salesChannelId = 0)
        => ShippingMethodCommand.GetEligibleShippingMethodsAsync(shippingPostcode,
            accountId,
            countryId,
            siteId,
            salesChannelId);

    public static async Task<ShippingMethodCollection> BatchUpdateShippingMethodAssociationAsync(
        ShippingMethodAssociationData request,
        bool createDefault = false)
    {
        // Starting empty lets a request that matches no target fall through to the listing below.
        ShippingMethodCollection updateResult = new ShippingMethodCollection();
        // Ids come from the request's methods; with no method list the array is null and is passed
        // on as null.
        var shippingMethodIds = request?.ShippingMethods?.Select(item => item.Id)?.ToArray();
        if (request?.AccountId > 0)
        {
            // Only the first positive target is used, in the order site, sales channel, country,
            // address location. With SiteId 5 and CountryId 3, only the site association runs.
            if (request.SiteId > 0)
            {
                updateResult = await ShippingMethodCommand.AssociateShippingMethodsToSiteAsync(
                    request.SiteId,
                    shippingMethodIds);
            }
            else if (request.SalesChannelId > 0)
            {
                updateResult = await ShippingMethodCommand.AssociateShippingMethodsToSalesChannelAsync(
                    request.SalesChannelId,
                    shippingMethodIds);
            }
            else if (request.CountryId > 0)
            {
                // The country and address location associations also take the account id; the site
                // and sales channel ones do not.
                updateResult = await ShippingMethodCommand.AssociateShippingMethodsToCountryAsync(
                    request.AccountId,
                    request.CountryId,
                    shippingMethodIds);
            }
            else if (request.AddressLocationId > 0)
            {
                updateResult = await ShippingMethodCommand.AssociateShippingMethodsToAddressLocationAsync(
                    request.AccountId,
                    request.AddressLocationId,
                    shippingMethodIds);
            }
        }

        // When nothing was associated, including a null or zero-account request, the current
        // method list is returned instead. That list creates a default option only when
        // createDefault is set.
        if (updateResult?.Count > 0)
        {
            return updateResult;
        }

        return await GetShippingMethodsAsync(request, createDefault);
    }
}
