/*
 * Lists global currencies and an account's currencies, creating the account's base currency on
 * demand. When an account has no system-defined active currency, its default currency is written
 * as the base currency with an exchange rate of 1 and returned on its own.
 */
using TorroZo.Common.Directory;
using TorroZo.Data;
using TorroZo.Data.Accounts;

namespace TorroZo.Core.Currencies;

public class CurrencyManager
{
    public static Task<CurrencyCollection> GetTorroZoGlobalCurrenciesAsync()
    {
        return CurrencyCommand.GetTorroZoGlobalCurrenciesAsync();
    }
    
    public static async Task<AccountCurrencyCollection> GetAccountCurrenciesAsync(long accountId, bool fiatCurrencyOnly = true)
    {
        if (accountId > 0)
        {
            var result = await CurrencyCommand.GetAccountCurrenciesAsync(accountId, EntityStatus.Active, fiatCurrencyOnly);
            // Only SystemDefined entries are counted, so a result holding only user-added
            // currencies still triggers seeding; a null result counts as zero.
            if ((result?.Count(item => item.SystemDefined) ?? 0) == 0)
            {
                var acc = await AccountCommand.GetAccountAsync(accountId);
                if (acc?.DefaultCurrencyId > 0)
                {
                    var currency =
                        await CreateOrUpdateAccountCurrency(new AccountCurrency
                        {
                            Id = acc.DefaultCurrencyId, AccountId = accountId,
                            ExchangeRateToBaseCurrency = 1, IsBaseCurrency = true,
                            Status = EntityStatus.Active
                        });
                    if (currency != null && currency.Id > 0)
                    {
                        return new AccountCurrencyCollection { currency };
                    }

                    // If creation fails or returns no id, the warning is logged and the method
                    // falls through to an empty collection.
                    OeCore.LogWarning(OeCore.Presets.LogEventIds.Core.GENERAL_ERROR,
                        "Creating default account currency attempted, however returned object indicates no record indicates an error",
                        currency);
                }
            }
            else
            {
                return result;
            }
        }

        return new AccountCurrencyCollection();
    }

    public static Task<AccountCurrency> CreateOrUpdateAccountCurrency(AccountCurrency accountCurrency)
    {
        // Both the account id and the currency id must be positive; otherwise a completed null
        // task is returned.
        if (accountCurrency?.AccountId > 0 && accountCurrency != null && accountCurrency.Id > 0)
        {
            return CurrencyCommand.CreateOrUpdateAccountCurrency(accountCurrency);
        }

        return Task.FromResult<AccountCurrency>(null);
    }
}
