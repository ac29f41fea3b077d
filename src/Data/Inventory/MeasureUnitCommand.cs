/*
 * Stores MeasureUnit rows and lists them filtered in memory and paged in id order.
 */
using TorroZo.Common.Inventory;

namespace TorroZo.Data.Inventory;

public static class MeasureUnitCommand
{
    public static Task<MeasureUnit> CreateUnitAsync(MeasureUnit unit) => EntityStore.InsertAsync(unit);
    public static Task<MeasureUnit> UpdateUnitAsync(MeasureUnit unit) => EntityStore.UpdateAsync(unit);
    public static Task<MeasureUnit> GetUnitAsync(long id) => EntityStore.GetAsync<MeasureUnit>(id);
    public static Task<bool> DeleteUnitAsync(long id) => EntityStore.DeleteAsync<MeasureUnit>(id);

    /// <summary>
    /// Status must match exactly, with no any-value. Only a unitGroupId of exactly 0 skips the
    /// group filter. The name is a whole, case-insensitive match, not a keyword search.
    /// </summary>
    public static async Task<MeasureUnitCollection> GetUnitsAsync(int pageIndex, int pageSize, long accountId, long unitGroupId, string unitName, EntityStatus status) =>
        (await EntityStore.ListAsync<MeasureUnit>(u => (accountId <= 0 || u.AccountId == accountId) && (unitGroupId == 0 || u.UnitGroupId == unitGroupId) &&
            (unitName.IsNullOrEmpty() || string.Equals(u.Name, unitName, StringComparison.OrdinalIgnoreCase)) && u.Status == status))
        .Page<MeasureUnit, MeasureUnitCollection>(pageIndex, pageSize);
}
