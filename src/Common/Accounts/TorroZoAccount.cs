/*
 * Account record holding its name, optional kind, primary admin user and contact, default site,
 * currency, sales channel, country and language ids, and its price tax rules.
 */
namespace TorroZo.Common.Accounts;

public class TorroZoAccount : BaseEntity
{
    public string Name { get; set; }
    public TorroZoAccountType? AccountType { get; set; }
    public long PrimaryAdminUserId { get; set; }
    public long PrimaryAdminUserContactId { get; set; }
    public long DefaultSiteId { get; set; }
    public long DefaultCurrencyId { get; set; }
    public PriceVatCalculationType ProductPriceVatCalculationType { get; set; }
    /// <summary>
    /// Two decimal places unless set otherwise.
    /// </summary>
    public int CurrencyDecimals { get; set; } = 2;
    public long DefaultSalesChannelId { get; set; }
    public long DefaultCountryId { get; set; }
    public long DefaultLanguageId { get; set; }
    public Taxes.TaxDependencyType TaxDependencyType { get; set; }
}

public class TorroZoAccountCollection : BaseEntityCollection<TorroZoAccount>
{
}
