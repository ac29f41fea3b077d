/*
 * Keeps a product's measure units as private link rows, each joining one product to one
 * MeasureUnit with a volume and a base flag. Links are read back as ProductMeasureUnit by merging
 * each link with its MeasureUnit. Each public method loads all links of the product first, and
 * ReadAsync takes that list to find the base unit id. Creation refuses a second link to the same
 * unit, and switching the base divides every volume by the new base's volume so the volumes become
 * relative to it.
 */
using TorroZo.Common.Inventory;

namespace TorroZo.Data.Inventory;

/// <summary>A product's measure units: each row links a measure unit to the product with its volume in the base unit (the first linked is the base
/// until another is made so); the Id read back is the measure unit's.</summary>
public static class ProductMeasureUnitCommand
{
    /// <summary>
    /// Stored under its own kind name like any entity; its own Id is used only to update and delete
    /// links, since readers see the measure unit's id instead.
    /// </summary>
    private class ProductMeasureUnitLink : BaseEntity
    {
        public long ProductId { get; set; }
        public long MeasureUnitId { get; set; }
        public decimal VolumeToBaseUnit { get; set; }
        public bool IsBaseUnit { get; set; }
    }

    private static Task<List<ProductMeasureUnitLink>> Links(long productId) =>
        EntityStore.ListAsync<ProductMeasureUnitLink>(l => l.ProductId == productId);

    /// <summary>
    /// A missing MeasureUnit still yields a result, with null names, zero account and group, and
    /// Active status. BaseMeasureUnitId comes from the first flagged link in the list, or is 0 when
    /// none is flagged.
    /// </summary>
    private static async Task<ProductMeasureUnit> ReadAsync(ProductMeasureUnitLink link, List<ProductMeasureUnitLink> all)
    {
        var unit = await EntityStore.GetAsync<MeasureUnit>(link.MeasureUnitId);
        return new ProductMeasureUnit
        {
            Id = link.MeasureUnitId, ProductId = link.ProductId, AccountId = unit?.AccountId ?? 0, UnitGroupId = unit?.UnitGroupId ?? 0,
            Name = unit?.Name, PluralName = unit?.PluralName, Status = unit?.Status ?? EntityStatus.Active, VolumeToBaseUnit = link.VolumeToBaseUnit,
            IsBaseUnit = link.IsBaseUnit, BaseMeasureUnitId = all.FirstOrDefault(l => l.IsBaseUnit)?.MeasureUnitId ?? 0
        };
    }

    public static async Task<ProductMeasureUnit> CreateUnitAsync(long productId, long unitId, decimal volumeToBaseUnit, bool isBaseUnit)
    {
        var all = await Links(productId);
        // Returns null when the unit is already linked to the product.
        if (all.Any(l => l.MeasureUnitId == unitId)) return null;
        // The first link of a product always becomes the base unit, whatever isBaseUnit says.
        var link = await EntityStore.InsertAsync(new ProductMeasureUnitLink { ProductId = productId, MeasureUnitId = unitId, VolumeToBaseUnit = volumeToBaseUnit, IsBaseUnit = isBaseUnit || all.Count == 0 });
        // The new link is added to the loaded list so ReadAsync sees it when finding the base.
        all.Add(link);
        return await ReadAsync(link, all);
    }

    public static async Task<ProductMeasureUnit> UpdateUnitAsync(long productId, long unitId, decimal volumeToBaseUnit, bool isBaseUnit)
    {
        var all = await Links(productId);
        var link = all.FirstOrDefault(l => l.MeasureUnitId == unitId);
        if (link == null) return null;
        link.VolumeToBaseUnit = volumeToBaseUnit;
        link.IsBaseUnit = isBaseUnit;
        await EntityStore.UpdateAsync(link);
        return await ReadAsync(link, all);
    }

    public static async Task<ProductMeasureUnit> GetUnitAsync(long productId, long unitId)
    {
        var all = await Links(productId);
        var link = all.FirstOrDefault(l => l.MeasureUnitId == unitId);
        return link == null ? null : await ReadAsync(link, all);
    }

    public static async Task<ProductMeasureUnitCollection> GetUnitsAsync(int pageIndex, int pageSize, long productId, long accountId, long unitGroupId,
        string unitName, EntityStatus status)
    {
        var all = await Links(productId);
        var units = new List<ProductMeasureUnit>();
        // Each link costs one MeasureUnit read; the filters then apply to the merged values, with
        // status compared exactly.
        foreach (var link in all) units.Add(await ReadAsync(link, all));
        return units.Where(u => (accountId <= 0 || u.AccountId == accountId) && (unitGroupId == 0 || u.UnitGroupId == unitGroupId) &&
                                (unitName.IsNullOrEmpty() || string.Equals(u.Name, unitName, StringComparison.OrdinalIgnoreCase)) && u.Status == status)
            .OrderByDescending(u => u.IsBaseUnit).Page<ProductMeasureUnit, ProductMeasureUnitCollection>(pageIndex, pageSize);
    }

    /// <summary>
    /// True when at least one link of the product to the unit was removed.
    /// </summary>
    public static async Task<bool> DeleteUnitAsync(long productId, long unitId) =>
        await EntityStore.DeleteManyAsync<ProductMeasureUnitLink>((await Links(productId)).Where(l => l.MeasureUnitId == unitId).Select(l => l.Id)) > 0;

    /// <summary>Makes the unit the base one and rebases the others' volumes on it; returns the new base unit.</summary>
    public static async Task<ProductMeasureUnit> SwitchBaseMeasureUnit(long productId, long newBaseUnitId)
    {
        var all = await Links(productId);
        var newBase = all.FirstOrDefault(l => l.MeasureUnitId == newBaseUnitId);
        // Returns null for an unknown unit or a non-positive volume, since dividing by zero would
        // throw and a negative factor would flip every sign.
        if (newBase == null || newBase.VolumeToBaseUnit <= 0) return null;
        var factor = newBase.VolumeToBaseUnit;
        foreach (var link in all)
        {
            // E.g. with volumes box 12 and piece 1 and the box made base, the factor 12 gives box
            // 1 and piece 1/12, about 0.0833.
            link.VolumeToBaseUnit /= factor;
            // The reference comparison picks out exactly the new base among the loaded links and
            // clears the flag on all others.
            link.IsBaseUnit = link == newBase;
            await EntityStore.UpdateAsync(link);
        }

        return await ReadAsync(newBase, all);
    }
}
