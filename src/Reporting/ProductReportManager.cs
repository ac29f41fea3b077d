/*
 * Builds product reports: a sorting-order report per account, and a general product feed rendered
 * in memory as CSV bytes.
 */
using TorroZo.Common.Reporting;
using TorroZo.Data.Reporting;

namespace TorroZo.Core.Reporting;

public class ProductReportManager
{
    public static Task<ProductSortingOrderReport> GetProductSortingReportAsync(long accountId)
    {
        // A non-positive account id gives null without a data call.
        if (accountId <= 0) return Task.FromResult((ProductSortingOrderReport)null);
        return ProductReportCommand.GetProductSortingReportAsync(accountId);
    }

    public static async Task<byte[]> GetProductFeedGeneralReportAsync(
        ProductGeneralFeedQuery filters)
    {
        var productFeeds =
            await ProductReportCommand.GetProductFeedGeneralReportAsync(filters);
        using var stream = new MemoryStream();
        await using var writer = new StreamWriter(stream);
        // Invariant culture keeps the CSV's numbers and dates independent of the server locale;
        // ProductGeneralFeedCsvMap, registered below, decides the columns.
        await using var csv = new CsvHelper.CsvWriter(writer, System.Globalization.CultureInfo.InvariantCulture,
            false);

        stream.Position = 0;
        var map = new ProductGeneralFeedCsvMap();
        csv.Context.RegisterClassMap(map);
        await csv.WriteRecordsAsync(productFeeds);
        await writer.FlushAsync();
        await csv.FlushAsync();
        // The using declarations dispose csv, writer and stream only after this return value is
        // computed, so the stream is still open when it is read.
        return FileUtils.ReadStreamToEnd(stream);
    }
}
