/*
 * A currency as one account uses it, with its rate to the account's base currency, base and
 * system-defined flags and display text.
 */
namespace TorroZo.Common.Directory;

public class AccountCurrency : BaseEntity
{
    public long AccountId { get; set; }
    public decimal ExchangeRateToBaseCurrency { get; set; }
    public bool IsBaseCurrency { get; set; }
    public bool SystemDefined { get; set; }
    public long BaseCurrencyId { get; set; }
    public string BaseCurrencyDisplay { get; set; }
    public string Display { get; set; }
    public string ThreeLetterCode { get; set; }
}

public class AccountCurrencyCollection : BaseEntityCollection<AccountCurrency>
{
}
