/*
 * Seeds a fixed set of platform currencies once, and keeps each account's chosen currencies in
 * AccountCurrencyRecord wrappers. Reading joins an account's rows to the global list by currency
 * id, takes code and display from it, and stamps every row with the base currency. Saving inserts
 * or replaces the wrapper for the account and currency pair, then rereads through the same join.
 */
using TorroZo.Common.Directory;

namespace TorroZo.Data;

public static class CurrencyCommand
{
    /// <summary>The platform's currencies, seeded at first use.</summary>
    private static readonly Currency[] GlobalCurrencies =
    [
        new() { Name = "US Dollar", ThreeLetterCode = "USD", Display = "$", IsFiatCurrency = true },
        new() { Name = "Euro", ThreeLetterCode = "EUR", Display = "€", IsFiatCurrency = true },
        new() { Name = "Pound Sterling", ThreeLetterCode = "GBP", Display = "£", IsFiatCurrency = true },
        new() { Name = "Japanese Yen", ThreeLetterCode = "JPY", Display = "¥", IsFiatCurrency = true },
        new() { Name = "Swiss Franc", ThreeLetterCode = "CHF", Display = "CHF", IsFiatCurrency = true },
        new() { Name = "Canadian Dollar", ThreeLetterCode = "CAD", Display = "CA$", IsFiatCurrency = true },
        new() { Name = "Australian Dollar", ThreeLetterCode = "AUD", Display = "A$", IsFiatCurrency = true },
        new() { Name = "Bitcoin", ThreeLetterCode = "BTC", Display = "₿", IsFiatCurrency = false },
    ];

    /// <summary>An account's currency, stored apart from the entity so that its Id stays the currency id.</summary>
    private class AccountCurrencyRecord : BaseEntity
    {
        /// <summary>
        /// Queries match on Currency.AccountId and Currency.Id. CreateOrUpdateAccountCurrency
        /// updates an existing record for that pair instead of adding another.
        /// </summary>
        public AccountCurrency Currency { get; set; }
    }

    public static async Task<CurrencyCollection> GetTorroZoGlobalCurrenciesAsync()
    {
        // Fresh Currency objects with Active status are built from the static array, so the shared
        // array itself is never handed to the store.
        var currencies = await EntityStore.ListOrSeedAsync(() => GlobalCurrencies.Select(currency => new Currency
        {
            Name = currency.Name, ThreeLetterCode = currency.ThreeLetterCode, Display = currency.Display,
            IsFiatCurrency = currency.IsFiatCurrency, Status = EntityStatus.Active
        }));
        return currencies.ToCollection<Currency, CurrencyCollection>();
    }

    /// <summary>The account's currencies of the status, each with its code and display and those of the base currency.</summary>
    public static async Task<AccountCurrencyCollection> GetAccountCurrenciesAsync(long accountId, EntityStatus status, bool fiatCurrencyOnly)
    {
        // Keyed by currency id for the lookups below. ToDictionary throws if two global currencies
        // share an id.
        var global = (await GetTorroZoGlobalCurrenciesAsync()).ToDictionary(c => c.Id);
        // Rows whose id is not a global currency are dropped here and never reach the caller.
        var rows = (await EntityStore.ListAsync<AccountCurrencyRecord>(r => r.Currency.AccountId == accountId))
            .Select(r => r.Currency).Where(c => global.ContainsKey(c.Id)).ToList();
        // The base currency is found before the status filter, so rows still carry it when the
        // base row has another status. With no base row, the base id is 0 and the base display is
        // null.
        var baseCurrency = rows.FirstOrDefault(c => c.IsBaseCurrency);
        foreach (var row in rows)
        {
            // Code and display always come from the global list, overwriting whatever the stored
            // copy holds.
            row.Display = global[row.Id].Display;
            row.ThreeLetterCode = global[row.Id].ThreeLetterCode;
            row.BaseCurrencyId = baseCurrency?.Id ?? 0;
            row.BaseCurrencyDisplay = baseCurrency == null ? null : global[baseCurrency.Id].Display;
        }

        // For example, asking for Active with fiatCurrencyOnly set drops an active BTC row,
        // because its global entry is not fiat.
        return rows.Where(c => c.Status == status && (!fiatCurrencyOnly || global[c.Id].IsFiatCurrency))
            .ToCollection<AccountCurrency, AccountCurrencyCollection>();
    }

    /// <summary>Inserts or updates the account's row of the currency (Id is the currency id), returned as listed. The base currency is system defined.</summary>
    public static async Task<AccountCurrency> CreateOrUpdateAccountCurrency(AccountCurrency accountCurrency)
    {
        var record = (await EntityStore.ListAsync<AccountCurrencyRecord>(r =>
            r.Currency.AccountId == accountCurrency.AccountId && r.Currency.Id == accountCurrency.Id)).FirstOrDefault();
        // A base currency, or a stored row already marked system defined, sets SystemDefined even
        // when the incoming value is false. Nothing here clears it.
        accountCurrency.SystemDefined |= accountCurrency.IsBaseCurrency || record?.Currency.SystemDefined == true;
        if (record == null)
            await EntityStore.InsertAsync(new AccountCurrencyRecord { Currency = accountCurrency, Status = accountCurrency.Status });
        else
        {
            // The whole stored currency is replaced by the incoming object, so any field the
            // caller left empty is stored empty.
            record.Currency = accountCurrency;
            await EntityStore.UpdateAsync(record);
        }

        // The reread with the saved status fills code, display and base fields. If the row is
        // filtered out, for example because its id is not a global currency, the input object is
        // returned as given.
        return (await GetAccountCurrenciesAsync(accountCurrency.AccountId, accountCurrency.Status, false))
            .FirstOrDefault(c => c.Id == accountCurrency.Id) ?? accountCurrency;
    }
}
