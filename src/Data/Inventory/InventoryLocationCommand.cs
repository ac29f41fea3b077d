/*
 * Keeps InventoryLocation rows through EntityStore. Listing filters the account's locations in
 * memory and pages them by SortOrder. A status change reads the location, sets the status and
 * stores it again.
 */
using TorroZo.Common.Inventory;

namespace TorroZo.Data.Inventory;

public static class InventoryLocationCommand
{
    /// <summary>
    /// A null parent id or status, and an empty code or keywords, leave that filter off; the
    /// location code is compared case-sensitively.
    /// </summary>
    public static async Task<InventoryLocationCollection> GetInventoryLocationsAsync(int pageIndex, int pageSize, long accountId, string locationCode,
        long? parentLocationId, string nameKeywords, EntityStatus? entityStatus) =>
        (await EntityStore.ListAsync<InventoryLocation>(l => l.AccountId == accountId && (locationCode.IsNullOrEmpty() || l.LocationCode == locationCode) &&
            (parentLocationId == null || l.ParentLocationId == parentLocationId) && l.Name.MatchesKeywords(nameKeywords) &&
            (entityStatus == null || l.Status == entityStatus)))
        .OrderBy(l => l.SortOrder).Page<InventoryLocation, InventoryLocationCollection>(pageIndex, pageSize);

    public static Task<InventoryLocation> GetInventoryLocationAsync(long id) => EntityStore.GetAsync<InventoryLocation>(id);

    public static Task<InventoryLocation> CreateInventoryLocationAsync(InventoryLocation location, bool enforceStatusActive)
    {
        // When activation is not enforced, the caller's status is stored as given.
        if (enforceStatusActive) location.Status = EntityStatus.Active;
        return EntityStore.InsertAsync(location);
    }

    public static Task<InventoryLocation> UpdateInventoryLocationAsync(InventoryLocation location) => EntityStore.UpdateAsync(location);

    public static async Task<bool> ChangeInventoryLocationStatus(long id, EntityStatus status)
    {
        var location = await GetInventoryLocationAsync(id);
        // Returns false when no location has the id or when the update finds no row.
        if (location == null) return false;
        location.Status = status;
        return await EntityStore.UpdateAsync(location) != null;
    }

    public static Task<bool> DeleteInventoryLocationAsync(long id) => EntityStore.DeleteAsync<InventoryLocation>(id);
}
