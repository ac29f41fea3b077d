namespace TorroZo.Common.Accounts;

/// <summary>Whether the account's product prices are entered with tax or without; the names the code uses for each.</summary>
public enum PriceVatCalculationType
{
    NotSet = 0,
    TaxExcludedPrice = 1,
    ExcludingVat = TaxExcludedPrice,
    ExcludingVAT = TaxExcludedPrice,
    IncludingVat = 2,
    IncTax = IncludingVat
}
