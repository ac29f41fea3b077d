/*
 * Reads and writes which countries are enabled for an account, sales channel, site or shipping
 * method, with storage delegated to CountryCommand. Each request is handled under one scope,
 * picked in a fixed order: sales channel, then site, then shipping method, otherwise the account
 * itself. When a read finds nothing, the account's default country is associated with that scope
 * and the read is repeated, so an empty list seeds itself. Batch updates use the same scope order
 * and fall back to that self-seeding read when the write returns nothing.
 */
using TorroZo.Common.Directory;
using TorroZo.Data.Accounts;
using TorroZo.Data.Countries;

namespace TorroZo.Core.Countries;

public class CountryManager
{
    public static Task<CountryCollection> GetAllCountriesInSystemAsync()
    {
        return CountryCommand.GetAllCountriesInSystemAsync();
    }

    public static async Task<CountryCollection> GetEnabledCountriesAsync(CountryAssociationData request)
    {
        var result = new CountryCollection();
        // Without a request or a positive account id, the empty collection created above is
        // returned.
        if (request?.AccountId > 0)
        {
            // Example: SalesChannelId 4 with SiteId 9 reads only sales channel 4, because the
            // first matching scope wins and the site is ignored.
            if (request.SalesChannelId > 0)
            {
                result = await CountryCommand.GetEnabledCountriesBySalesChannelAsync(request.SalesChannelId);
                // On a null or empty result, the scope is seeded with the account's default
                // country and read again; if the account has no default or the association returns
                // nothing, the null or empty result stands.
                if (!(result?.Count > 0))
                {
                    var acc = await Accounts.AccountManager.GetAccountAsync(request.AccountId);
                    if (acc?.DefaultCountryId > 0)
                    {
                        var countriesAssociated = (await AssociateCountryToSalesChannelAsync(
                            request.SalesChannelId,
                            [acc.DefaultCountryId]))?.Count > 0;
                        if (countriesAssociated)
                        {
                            result = await CountryCommand.GetEnabledCountriesBySalesChannelAsync(request.SalesChannelId);
                        }
                    }
                }
            }
            else if (request.SiteId > 0)
            {
                result = await CountryCommand.GetEnabledCountriesBySiteAsync(request.SiteId);
                if (!(result?.Count > 0))
                {
                    var site = await TorroZo.Core.Sites.OSiteManager.GetSiteAsync(request.SiteId);
                    // The site must load with a positive Id and AccountId, but the default country
                    // still comes from request.AccountId rather than from the site's own account.
                    if (site != null && site.Id > 0 &&
                        site?.AccountId > 0)
                    {
                        var acc = await Accounts.AccountManager.GetAccountAsync(request.AccountId);
                        if (acc?.DefaultCountryId > 0)
                        {
                            var countriesAssociated = (await AssociateCountryToSiteAsync(
                                request.SiteId,
                                [acc.DefaultCountryId]))?.Count > 0;
                            if (countriesAssociated)
                            {
                                result = await CountryCommand.GetEnabledCountriesBySiteAsync(request.SiteId);
                            }
                        }
                    }
                }
            }
            else if (request.ShippingMethodId > 0)
            {
                result = await CountryCommand.GetEnabledCountriesByShippingMethodAsync(request.ShippingMethodId);
                if (!(result?.Count > 0))
                {
                    var acc = await Accounts.AccountManager.GetAccountAsync(request.AccountId);
                    if (acc?.DefaultCountryId > 0)
                    {
                        var countriesAssociated = (await AssociateCountryToShippingMethodAsync(
                            request.ShippingMethodId,
                            [acc.DefaultCountryId]))?.Count > 0;
                        if (countriesAssociated)
                        {
                            result = await CountryCommand.GetEnabledCountriesByShippingMethodAsync(request.ShippingMethodId);
                        }
                    }
                }
            }
            else
            {
                // SkipCache is forwarded only on this first account read; the re-read after
                // seeding uses the command's default.
                result = await CountryCommand.GetEnabledCountriesByAccountAsync(request.AccountId, request.SkipCache);
                if (!(result?.Count > 0))
                {
                    var acc = await Accounts.AccountManager.GetAccountAsync(request.AccountId);
                    if (acc?.DefaultCountryId > 0)
                    {
                        var countriesAssociated =
                            (await AssociateCountryToAccountAsync(request.AccountId, [acc.DefaultCountryId]))?.Count > 0;
                        if (countriesAssociated)
                        {
                            result = await CountryCommand.GetEnabledCountriesByAccountAsync(request.AccountId);
                        }
                    }
                }
            }
        }

        return result;
    }

    public static async Task<CountryCollection> BatchUpdateCountryAssociationAsync(CountryAssociationData request)
    {
        var result = new CountryCollection();
        // Country ids come from request.Countries and are null when it is absent; the writes below
        // go straight to CountryCommand rather than through the guarded Associate methods further
        // down.
        var countryIds = request.Countries?.Select(item => item.Id).ToArray();
        if (request?.AccountId > 0)
        {
            // Same scope order as GetEnabledCountriesAsync: sales channel, then site, then
            // shipping method, then account.
            if (request.SalesChannelId > 0)
            {
                result = await CountryCommand.AssociateCountryToSalesChannelAsync(request.SalesChannelId, countryIds);
            }
            else if (request.SiteId > 0)
            {
                result = await CountryCommand.AssociateCountryToSiteAsync(request.SiteId, countryIds);
            }
            else if (request.ShippingMethodId > 0)
            {
                result = await CountryCommand.AssociateCountryToShippingMethodAsync(request.ShippingMethodId,
                    countryIds);
            }
            else
            {
                result = await CountryCommand.AssociateCountryToAccountAsync(request.AccountId, countryIds);
            }
        }

        // A null or empty write result, including one from an invalid account id, falls back to
        // the current enabled list, and that read may itself seed the default country.
        if (!(result?.Count > 0))
        {
            return await GetEnabledCountriesAsync(request);
        }

        return result;
    }

    /// <summary>
    /// Associate Account with given countries as enabled countries
    /// </summary>
    public static Task<CountryCollection> AssociateCountryToAccountAsync(long accountId, long[] countryIds)
    {
        // A non-positive account id, or null or empty country ids, gives a completed empty
        // collection instead of a data call.
        if (accountId > 0 && countryIds != null && countryIds.Length > 0)
        {
            return CountryCommand.AssociateCountryToAccountAsync(accountId, countryIds);
        }

        return Task.FromResult(new CountryCollection());
    }

    public static Task<CountryCollection> AssociateCountryToSiteAsync(long siteId, long[] countryIds)
    {
        // Same guard as the account version: an invalid id or no country ids gives an empty
        // collection.
        if (siteId > 0 && countryIds != null && countryIds.Length > 0)
        {
            return CountryCommand.AssociateCountryToSiteAsync(siteId, countryIds);
        }

        return Task.FromResult(new CountryCollection());
    }

    public static Task<CountryCollection> AssociateCountryToSalesChannelAsync(long salesChannelId,
        long[] countryIds)
    {
        if (salesChannelId > 0 && countryIds != null && countryIds.Length > 0)
        {
            return CountryCommand.AssociateCountryToSalesChannelAsync(salesChannelId, countryIds);
        }

        return Task.FromResult(new CountryCollection());
    }

    public static Task<CountryCollection> AssociateCountryToShippingMethodAsync(long shippingMethodId,
        long[] countryIds)
    {
        // Same guard again, applied to the shipping method id.
        if (shippingMethodId > 0 && countryIds != null && countryIds.Length > 0)
        {
            return CountryCommand.AssociateCountryToShippingMethodAsync(shippingMethodId, countryIds);
        }

        return Task.FromResult(new CountryCollection());
    }
}
