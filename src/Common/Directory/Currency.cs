/*
 * A currency with its name, three-letter code, display text and fiat flag, plus its collection.
 */
namespace TorroZo.Common.Directory;

public class Currency : BaseEntity
{
    public string Name { get; set; }
    public string ThreeLetterCode { get; set; }
    public string Display { get; set; }
    public bool IsFiatCurrency { get; set; }
}

public class CurrencyCollection : BaseEntityCollection<Currency>
{
}
