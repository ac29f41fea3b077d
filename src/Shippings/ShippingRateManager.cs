/*
 * Loads an account's shipping rates through ShippingRateCommand and narrows them to the ones that
 * apply to a destination given by country, site, address location or postcode. A postcode is
 * geocoded through GeocodingUtils with OeCore's Google Maps key. The returned country, region,
 * county and town names are matched to address location ids at levels 0 to 3 through
 * AddressLocationManager. These ids and the caller's own ids drive include and exclude lists on
 * each rate's ShippingRateCriteria. Create, update and delete check ids before calling the command
 * layer.
 */
using TorroZo.Common.Shipping;
using TorroZo.Core.Addresses;
using TorroZo.Core.Countries;
using TorroZo.Data.Shippings;
using TorroZo.Restme.GoogleUtils;

namespace TorroZo.Core.Shippings;

public class ShippingRateManager
{
	public static async Task<ShippingRateCollection> GetShippingRatesAsync(int pageIndex, int pageSize,
		long accountId, long shippingMethodId = 0, long countryId = 0, long siteId = 0, long locationId = 0,
		string shippingPostcode = null, long shippingRateGroupId = 0,
		EntityStatus[] statuses = null, bool skipCache = false)
	{
		if (accountId <= 0) return new ShippingRateCollection();
		var ratesResult = await ShippingRateCommand.GetShippingRatesAsync(pageIndex, pageSize, accountId,
			shippingMethodId, statuses, shippingRateGroupId, skipCache);
		// When no rates come back, or no country, site, location, group or postcode is given, the
		// command result is returned unfiltered, so inactive rates are kept on that path; a group
		// id alone still forces the active-status filter below.
		if (!(ratesResult?.Count > 0) || (countryId <= 0 && siteId <= 0 && locationId <= 0 &&
			shippingRateGroupId <= 0 && StringExtensions.IsNullOrEmpty(shippingPostcode))) return ratesResult;
		// Load address location location by post code
		var countryLv0_id = 0L;
		// Each id stays 0 when geocoding gives no name at that level or no matching location is
		// found.
		var countryLv1_id = 0L;
		var countryLv2_id = 0L;
		var countryTown_id = 0L;
		var countryLv0 = string.Empty;
		var countryLv1 = string.Empty;
		var countryLv2 = string.Empty;
		var countryTown = string.Empty;
		if (StringExtensions.IsNotNullOrEmpty(shippingPostcode))
		{
			try
			{
				var countryInSystem = await CountryManager.GetAllCountriesInSystemAsync();
				var country = countryInSystem?.FirstOrDefault(item => item.Id == countryId);
                // The query is the postcode, then ", ", then the system country's name; when
                // countryId matches no system country the name part is empty and the geocoder gets
                // the postcode with a trailing comma.
                var geoAddress = await GeocodingUtils.GetGeoAddressAsync(OeCore.Instance.GoogleMapApiKey,
	                (shippingPostcode) + (", " + country?.Name));
                var countryName = country?.Name ?? geoAddress?.CountryFullName;
                if (geoAddress != null)
                {
	                countryLv0 = geoAddress.CountryFullName;
	                countryLv1 = geoAddress.RegionStateFullName;
	                countryLv2 = geoAddress.CountyProvinceFullName;
	                countryTown = geoAddress.TownCityFullName;
	                if (StringExtensions.IsNotNullOrEmpty(countryLv0))
	                {
		                countryLv0_id = (await AddressLocationManager.FindAddressLocationAsync(countryLv0,
			                country?.Name ?? geoAddress.CountryFullName, 0))?.Id ?? 0;
	                }

	                if (StringExtensions.IsNotNullOrEmpty(countryLv1))
	                {
		                countryLv1_id = (await AddressLocationManager.FindAddressLocationAsync(countryLv1,
			                country?.Name ?? geoAddress.CountryFullName, 1))?.Id ?? 0;
	                }

	                if (StringExtensions.IsNotNullOrEmpty(countryLv2))
	                {
		                countryLv2_id = (await AddressLocationManager.FindAddressLocationAsync(countryLv2,
			                country?.Name ?? geoAddress.CountryFullName, 2))?.Id ?? 0;
	                }

	                if (StringExtensions.IsNotNullOrEmpty(countryTown))
	                {
		                // Towns are looked up at level 3 with an extra true argument that the
		                // other levels do not pass.
		                countryTown_id = (await AddressLocationManager.FindAddressLocationAsync(countryTown,
			                country?.Name ?? geoAddress.CountryFullName, 3, true))?.Id ?? 0;
	                }
	                // If the first geocode yields nothing below country level, it is retried with
	                // the trimmed postcode alone and no country suffix, and each level the retry
	                // names is looked up again, overwriting that level's earlier id.
	                if (StringExtensions.IsNullOrEmpty(countryLv1) && StringExtensions.IsNullOrEmpty(countryLv2) && StringExtensions.IsNullOrEmpty(countryTown))
	                {
		                geoAddress = await GeocodingUtils.GetGeoAddressAsync(
			                OeCore.Instance.GoogleMapApiKey, shippingPostcode?.Trim() ?? "");
		                if (StringExtensions.IsNullOrEmpty(countryName))
			                countryName = country?.Name ?? geoAddress?.CountryFullName;
		                if (geoAddress != null)
		                {
			                countryLv0 = geoAddress.CountryFullName;
			                countryLv1 = geoAddress.RegionStateFullName;
			                countryLv2 = geoAddress.CountyProvinceFullName;
			                countryTown = geoAddress.TownCityFullName;
			                if (StringExtensions.IsNotNullOrEmpty(countryLv0))
			                {
				                countryLv0_id = (await AddressLocationManager.FindAddressLocationAsync(countryLv0,
					                countryName, 0))?.Id ?? 0;
			                }

			                if (StringExtensions.IsNotNullOrEmpty(countryLv1))
			                {
				                countryLv1_id = (await AddressLocationManager.FindAddressLocationAsync(countryLv1,
					                countryName, 1))?.Id ?? 0;
			                }

			                if (StringExtensions.IsNotNullOrEmpty(countryLv2))
			                {
				                countryLv2_id = (await AddressLocationManager.FindAddressLocationAsync(countryLv2,
					                countryName, 2))?.Id ?? 0;
			                }

			                if (StringExtensions.IsNotNullOrEmpty(countryTown))
			                {
				                countryTown_id = (await AddressLocationManager.FindAddressLocationAsync(countryTown,
					                countryName, 3, true))?.Id ?? 0;
			                }
		                }
	                }
                }
			}
			catch (Exception ex)
			{
				// Any failure in geocoding or lookup is logged as a warning rather than thrown,
				// and filtering carries on with whatever ids were set before the failure.
				OeCore.LogWarning($"Failed calculating address location Id after query of country " +
				                  $"[{countryId}], site [{siteId}], postcode of [{shippingPostcode}]: {ex.Message}", ex);
			}
		}
		
		// Shipping rate will be furthur filtered in on countryId and site Id
		var applicableRates = ratesResult.Where(rate => rate.Status == EntityStatus.Active);
		// A rate passes the country test when its limited list contains countryId or is empty, and
		// is then dropped only if its exclude list contains countryId; e.g. a rate limited to
		// countries 5 and 7 with 7 excluded passes for 5 and fails for 7 and 9.
		if (countryId > 0) applicableRates = applicableRates.Where(rate =>
				rate.ShippingRateCriteria?.LimitedToCountryIds?.Contains(countryId) == true ||
				(rate.ShippingRateCriteria?.LimitedToCountryIds?.Count ?? 0) == 0)
			.Where(rate =>
				rate.ShippingRateCriteria?.ExcludeCountryIds?.Contains(countryId) != true ||
				(rate.ShippingRateCriteria?.ExcludeCountryIds?.Count ?? 0) == 0);

		// Sites follow the same rule with siteId: limited-or-empty first, then not excluded.
		if (siteId > 0) applicableRates = applicableRates.Where(rate =>
				rate.ShippingRateCriteria?.LimitedToSiteIds?.Contains(siteId) == true ||
				(rate.ShippingRateCriteria?.LimitedToSiteIds?.Count ?? 0) == 0)
			.Where(rate =>
				rate.ShippingRateCriteria?.ExcludeSiteIds?.Contains(siteId) != true ||
				(rate.ShippingRateCriteria?.ExcludeSiteIds?.Count ?? 0) == 0);

		// The location filter runs when the caller or the geocoding produced any location id; a
		// rate passes if its limited list holds any of the five ids or is empty, and is removed if
		// its exclude list holds any of them.
		if (locationId > 0 || countryLv0_id > 0 || countryLv1_id > 0 || countryLv2_id > 0 || countryTown_id > 0)
		{
			applicableRates = applicableRates.Where(rate =>
					rate.ShippingRateCriteria?.LimitedToAddressLocationIds?.Contains(locationId) == true  ||
					rate.ShippingRateCriteria?.LimitedToAddressLocationIds?.Contains(countryLv0_id) == true ||
					rate.ShippingRateCriteria?.LimitedToAddressLocationIds?.Contains(countryLv1_id) == true ||
					rate.ShippingRateCriteria?.LimitedToAddressLocationIds?.Contains(countryLv2_id) == true ||
					rate.ShippingRateCriteria?.LimitedToAddressLocationIds?.Contains(countryTown_id) == true ||
					(rate.ShippingRateCriteria?.LimitedToAddressLocationIds?.Count ?? 0) == 0)
				.Where(rate =>
					(rate.ShippingRateCriteria?.ExcludeAddressLocationIds?.Contains(locationId) != true &&
					rate.ShippingRateCriteria?.ExcludeAddressLocationIds?.Contains(countryLv0_id) != true &&
					rate.ShippingRateCriteria?.ExcludeAddressLocationIds?.Contains(countryLv1_id) != true &&
					rate.ShippingRateCriteria?.ExcludeAddressLocationIds?.Contains(countryLv2_id) != true &&
					rate.ShippingRateCriteria?.ExcludeAddressLocationIds?.Contains(countryTown_id) != true) ||
					(rate.ShippingRateCriteria?.ExcludeAddressLocationIds?.Count ?? 0) == 0);
		}
		
		// The deferred query is materialised into a new collection here; Count() and AddRange each
		// enumerate it, so the filters run twice.
		ratesResult = new ShippingRateCollection();
		if (applicableRates is not null && applicableRates.Count() > 0)
			ratesResult.AddRange(applicableRates);
		return ratesResult;
	}

	public static Task<ShippingRate> CreateShippingRateAsync(ShippingRate rate)
	{
		// A new rate must name a positive ShippingMethodId; otherwise null is returned without a
		// command call.
		return !(rate?.ShippingMethodId > 0) ? Task.FromResult((ShippingRate)null) :
			ShippingRateCommand.CreateShippingRateAsync(rate);
	}

	public static Task<ShippingRate> UpdateShippingRateAsync(ShippingRate rate)
	{
		// Update also needs a positive Id, so unsaved rates are rejected with null.
		return (rate is not null) && rate.Id > 0 && rate?.ShippingMethodId > 0
			? ShippingRateCommand.UpdateShippingRateAsync(rate)
			: Task.FromResult((ShippingRate)null);
	}

	public static Task<bool> DeleteShippingRateAsync(long shippingRateId)
	{
		// Non-positive ids return false without calling the command.
		return shippingRateId <= 0 ? Task.FromResult(false) :
			ShippingRateCommand.DeleteShippingRateAsync(shippingRateId);
	}
}
