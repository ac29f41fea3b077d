/*
 * Covers sales channel setup and the customer and product reports. Asking for internet retail
 * channels on an account with none seeds one channel and a Default category, and later queries
 * reuse them. The report test sums a customer's orders over a date range, reads back a product
 * sort order and checks the exact CSV product feed.
 */
using System.Text;
using TorroZo.Common.Reporting;
using TorroZo.Common.Sales;
using TorroZo.Core.Products;
using TorroZo.Core.Reporting;
using TorroZo.Core.Sales;
using TorroZo.Core.Tests.Products;
using TorroZo.Data;

namespace TorroZo.Core.Tests.Sales;

public class SalesChannelAndReportTests
{
    [Fact]
    public async Task FirstRetailListingSeedsTheDefaultChannelAndCategory()
    {
        var account = TestHost.NewId();
        // Without ChannelTypes nothing is seeded, so a new account has no channels.
        Assert.Empty(await SalesChannelManager.GetSalesChannelsAsync(new SalesChannelSearchFilter { AccountId = account }));
        var filter = new SalesChannelSearchFilter { AccountId = account, ChannelTypes = [SalesChannelType.InternetRetail] };
        // Asking for internet retail creates the channel on the first call; the repeat query still
        // finds only one.
        var channel = Assert.Single(await SalesChannelManager.GetSalesChannelsAsync(filter));
        Assert.Single(await SalesChannelManager.GetSalesChannelsAsync(filter));
        // Wholesale is not seeded by the same request.
        Assert.Empty(await SalesChannelManager.GetSalesChannelsAsync(new SalesChannelSearchFilter { AccountId = account, ChannelTypes = [SalesChannelType.Wholesale] }));
        channel.Name = "Web shop";
        Assert.Equal("Web shop", (await SalesChannelManager.UpdateSalesChannelAsync(channel)).Name);
        Assert.Equal("Web shop", (await SalesChannelManager.GetSalesChannelAsync(channel.Id)).Name);
        Assert.NotNull(await SalesChannelManager.CreateNewSalesChannelAsync(new SalesChannel { AccountId = account, Name = "Shop", ChannelType = SalesChannelType.PointOfSale }));
        // A channel with no name or type is refused with null.
        Assert.Null(await SalesChannelManager.CreateNewSalesChannelAsync(new SalesChannel { AccountId = account }));

        // The seeded category is the only one and is named Default.
        var category = Assert.Single(await SalesChannelManager.GetSalesChannelCategoriesAsync(account));
        Assert.Equal("Default", category.Name);
        category.Name = "Online";
        Assert.Equal("Online", (await SalesChannelManager.UpdateSalesChannelCategoryAsync(category)).Name);
        Assert.Equal("Online", (await SalesChannelManager.GetSalesChannelCategoryAsync(category.Id)).Name);
        // Creating a category that already has an id is refused with null.
        Assert.Null(await SalesChannelManager.CreateSalesChannelCategoryAsync(category));
        Assert.True(await SalesChannelManager.DeleteSalesChannelCategoryAsync(category.Id));
        // A second delete of the same id reports false.
        Assert.False(await SalesChannelManager.DeleteSalesChannelCategoryAsync(category.Id));
    }

    [Fact]
    public async Task ReportsSumOrdersSortProductsAndWriteTheFeed()
    {
        var customer = TestHost.NewId();
        // Over both orders the totals are 40 + 60 = 100, and the tax is 8 + 12 = 20.
        await EntityStore.InsertAsync(new SalesOrder { CustomerId = customer, OrderTotalExclTax = 40, OrderTotalTax = 8, CreatedOnUtc = DateTime.UtcNow.AddDays(-10) });
        await EntityStore.InsertAsync(new SalesOrder { CustomerId = customer, OrderTotalExclTax = 60, OrderTotalTax = 12, CreatedOnUtc = DateTime.UtcNow });
        var all = await CustomerReportManager.GetCustomerOrderSummaryAsync(customer);
        Assert.Equal((2, 100m, 20m), (all.TotalOrderCount, all.TotalOrderValueExclTax, all.TotalOrderTax));
        // From yesterday on, the order from ten days ago is left out.
        Assert.Equal(1, (await CustomerReportManager.GetCustomerOrderSummaryAsync(customer, DateTime.UtcNow.AddDays(-1))).TotalOrderCount);

        var shirt = await Catalog.NewProductAsync();
        await ProductManager.UpdateProductSortingAsync(shirt.AccountId, [shirt.Id], 3);
        Assert.Equal(3, Assert.Single((await ProductReportManager.GetProductSortingReportAsync(shirt.AccountId)).Items).SortOrder);
        // Account 0 yields null rather than an empty report.
        Assert.Null(await ProductReportManager.GetProductSortingReportAsync(0));
        var csv = Encoding.UTF8.GetString(await ProductReportManager.GetProductFeedGeneralReportAsync(new ProductGeneralFeedQuery { AccountId = shirt.AccountId }));
        // The feed is UTF-8 CSV with a header row, CRLF line endings and the price written with
        // one decimal place.
        Assert.Equal($"id,title,sku,availability,price\r\n{shirt.Id},Shirt,SH,in stock,10.0\r\n", csv);
    }
}
