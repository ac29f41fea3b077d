using TorroZo.Common.Inventory;
using TorroZo.Core.Inventory;
using TorroZo.Core.Products;
using TorroZo.Core.Tests.Products;

namespace TorroZo.Core.Tests.Inventory;

public class InventoryTests
{
    [Fact]
    public async Task FirstListingSeedsTheDefaultLocation()
    {
        var account = TestHost.NewId();
        var seeded = Assert.Single(await InventoryLocationManager.GetInventoryLocationsAsync(0, 10, account));
        Assert.Equal(("Default Location", "default-location"), (seeded.Name, seeded.LocationCode));
        Assert.Single(await InventoryLocationManager.GetInventoryLocationsAsync(0, 10, account));
        seeded.Name = "Main";
        Assert.Equal("Main", (await InventoryLocationManager.UpdateInventoryLocationAsync(seeded)).Name);
        Assert.True(await InventoryLocationManager.ChangeInventoryLocationStatus(seeded.Id, EntityStatus.InActive));
        Assert.Equal(EntityStatus.InActive, (await InventoryLocationManager.GetInventoryLocationAsync(seeded.Id)).Status);
        Assert.Empty(await InventoryLocationManager.GetInventoryLocationsAsync(0, 10, account, nameKeywords: "none"));
        Assert.True(await InventoryLocationManager.DeleteInventoryLocationAsync(seeded.Id));
        Assert.False(await InventoryLocationManager.DeleteInventoryLocationAsync(0));
    }

    [Fact]
    public async Task FirstListingSeedsFiveMeasureUnits()
    {
        var account = TestHost.NewId();
        var units = await MeasureUnitManager.GetUnitsAsync(0, 0, account);
        Assert.Equal(["Unit", "Piece", "Pair", "Box", "Pack"], units.Select(u => u.Name));
        Assert.Empty(await MeasureUnitManager.GetUnitsAsync(2, 5, account));
        Assert.Equal(5, (await MeasureUnitManager.GetUnitsAsync(0, 0, account)).Count);
        var dozen = await MeasureUnitManager.CreateUnitAsync(new MeasureUnit { AccountId = account, Name = "Dozen", Status = EntityStatus.Active });
        dozen.PluralName = "Dozens";
        Assert.Equal("Dozens", (await MeasureUnitManager.UpdateUnitAsync(dozen)).PluralName);
        Assert.Equal("Dozen", (await MeasureUnitManager.GetUnitAsync(dozen.Id)).Name);
        Assert.True(await MeasureUnitManager.DeleteUnitAsync(dozen.Id));
        Assert.Null(await MeasureUnitManager.CreateUnitAsync(dozen));
    }

    [Fact]
    public async Task ProductUnitsSeedTheBaseAndSwitchIt()
    {
        var product = await Catalog.NewProductAsync();
        var units = await MeasureUnitManager.GetUnitsAsync(0, 0, product.AccountId);
        var unit = Assert.Single(await ProductMeasureUnitManager.GetUnitsAsync(0, 0, product.Id));
        Assert.Equal((units[0].Id, true, 1m), (unit.Id, unit.IsBaseUnit, unit.VolumeToBaseUnit));
        var box = await ProductMeasureUnitManager.CreateUnitAsync(product.Id, units[3].Id, 12);
        Assert.Equal(12, (await ProductMeasureUnitManager.GetUnitAsync(product.Id, box.Id)).VolumeToBaseUnit);
        Assert.Equal(6, (await ProductMeasureUnitManager.UpdateProductMeasureUnit(product.Id, box.Id, 6)).VolumeToBaseUnit);
        var newBase = await ProductMeasureUnitManager.SwitchBaseMeasureUnit(product.Id, box.Id);
        Assert.Equal((box.Id, 1m), (newBase.BaseMeasureUnitId, newBase.VolumeToBaseUnit));
        Assert.Equal(1m / 6, (await ProductMeasureUnitManager.GetUnitAsync(product.Id, units[0].Id)).VolumeToBaseUnit);
        Assert.True(await ProductMeasureUnitManager.DeleteUnitAsync(product.Id, units[0].Id));
        Assert.False(await ProductMeasureUnitManager.DeleteUnitAsync(product.Id, units[0].Id));
        product.DefaultStockMeasureUnitId = units[0].Id;
        await ProductManager.UpdateProductAsync(product);
        Assert.Empty(await ProductMeasureUnitManager.GetUnitsAsync(2, 5, product.Id));
        Assert.Single(await ProductMeasureUnitManager.GetUnitsAsync(0, 0, product.Id));
    }

    [Fact]
    public async Task StockGoesInAndOutIsQueuedAndLogged()
    {
        var product = await Catalog.NewProductAsync();
        var location = (await InventoryLocationManager.GetInventoryLocationsAsync(0, 0, product.AccountId))[0];
        var units = await MeasureUnitManager.GetUnitsAsync(0, 0, product.AccountId);
        await ProductMeasureUnitManager.GetUnitsAsync(0, 0, product.Id);
        var box = await ProductMeasureUnitManager.CreateUnitAsync(product.Id, units[3].Id, 12);
        ProductStockOperationLog Op(StockOperationType type, decimal volume, long unitId, long stockId = 0) => new()
        {
            ProductId = product.Id, CreatedByUserId = 7, MeasureUnitId = unitId, InventoryLocationId = location.Id, ProductStockId = stockId,
            Volume = volume, OperationType = type
        };

        var stock = await ProductStockManager.OperateProductStockAsync(Op(StockOperationType.StockIn, 5, units[0].Id), product.AccountId, 7);
        Assert.Equal(5, stock.Volume);
        Assert.Equal(3, (await ProductStockManager.OperateProductStockAsync(Op(StockOperationType.StockOut, 2, units[0].Id, stock.Id))).Volume);
        await ProductStockManager.OperateProductStockAsync(Op(StockOperationType.BatchVolumeUpdate, 2, box.Id), product.AccountId);
        Assert.Equal(2, (await ProductStockManager.GetProductStocksAsync(0, 0, product.AccountId, product.Id)).Count);
        Assert.Equal(27, await ProductStockManager.GetMaxAllowedQuantityInBaseVolumeAsync(product.AccountId, product.Id, 0));
        Assert.Equal(0, await ProductStockManager.GetMaxAllowedQuantityInBaseVolumeAsync(product.AccountId, product.Id, 0, location.Id + 1));
        var logs = await ProductStockManager.GetStockOperationLogsAsync(0, 0, product.AccountId, product.Id);
        Assert.Equal([StockOperationType.BatchVolumeUpdate, StockOperationType.StockOut, StockOperationType.StockIn], logs.Select(l => l.OperationType));

        await Assert.ThrowsAsync<TorroZoSecurityException>(() => ProductStockManager.OperateProductStockAsync(Op(StockOperationType.StockOut, 9, units[0].Id, stock.Id)));
        await Assert.ThrowsAsync<TorroZoSecurityException>(() => ProductStockManager.OperateProductStockAsync(Op(StockOperationType.StockIn, 1, box.Id, stock.Id)));
        Assert.Null(await ProductStockManager.OperateProductStockAsync(Op(StockOperationType.StockIn, 1, units[0].Id, stock.Id), product.AccountId + 1));
        Assert.Null(await ProductStockManager.OperateProductStockAsync(Op(StockOperationType.StockIn, 1, units[0].Id, stock.Id), 0, 8));
        var other = await Catalog.NewProductAsync();
        var theirs = Op(StockOperationType.BatchVolumeUpdate, 0, units[0].Id, stock.Id);
        theirs.ProductId = other.Id;
        await Assert.ThrowsAsync<TorroZoSecurityException>(() => ProductStockManager.OperateProductStockAsync(theirs, other.AccountId));
        Assert.Equal(3, (await ProductStockManager.GetProductStocksAsync(0, 0, product.AccountId, product.Id))[0].Volume);
        Assert.True(await TestHost.QueuedAsync("ProductStockUpdatedPostProcess", TestHost.JobAbout<ProductStock>(product.Id)));
    }
}
