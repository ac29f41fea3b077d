/*
 * Per account: total products, counts of active, draft and inactive products, and total variants.
 */
namespace TorroZo.Common.Products.Reports;

public class ProductSummaryReport
{
    public long AccountId { get; set; }
    public int TotalProducts { get; set; }
    public int ActiveProducts { get; set; }
    public int DraftProducts { get; set; }
    public int InActiveProducts { get; set; }
    public int TotalVariants { get; set; }
}
