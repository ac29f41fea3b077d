/*
 * One product feed row; the CSV map writes every field except CurrencyId.
 */
namespace TorroZo.Common.Reporting;

public class ProductGeneralFeedRow
{
    public long Id { get; set; }
    public string Title { get; set; }
    public string Sku { get; set; }
    public string Availability { get; set; }
    public decimal Price { get; set; }
    public long CurrencyId { get; set; }
}
