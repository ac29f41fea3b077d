/*
 * A CsvHelper class map that names the feed's columns id, title, sku, availability and price.
 * CurrencyId has no map entry, so it is not a column when this map is used.
 */
using CsvHelper.Configuration;

namespace TorroZo.Common.Reporting;

public sealed class ProductGeneralFeedCsvMap : ClassMap<ProductGeneralFeedRow>
{
    public ProductGeneralFeedCsvMap()
    {
        Map(r => r.Id).Name("id");
        Map(r => r.Title).Name("title");
        Map(r => r.Sku).Name("sku");
        Map(r => r.Availability).Name("availability");
        Map(r => r.Price).Name("price");
    }
}
