using TorroZo.Common.Products;
using TorroZo.Core.Inventory;
using TorroZo.Core.Products;

namespace TorroZo.Core.Tests.Products;

/// <summary>A fresh account with its seeded measure units and one Active product priced 10.</summary>
public static class Catalog
{
    public static async Task<Product> NewProductAsync(string name = "Shirt")
    {
        var account = TestHost.NewId();
        await MeasureUnitManager.GetUnitsAsync(0, 0, account);
        return await ProductManager.CreateProductAsync(new Product
        {
            AccountId = account, Name = name, Sku = "SH", Status = EntityStatus.Active, TaxCategoryId = 4,
            CurrentUnitPrice = new TierPrice { UnitPrice = 10, CurrencyId = 1 }
        });
    }
}
