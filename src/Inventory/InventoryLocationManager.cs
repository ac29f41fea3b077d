/*
 * Lists an account's inventory locations and, when an unfiltered first-page query finds none,
 * creates one default location and returns it as a one-item list if creation succeeds. The other
 * methods check ids or required fields and call InventoryLocationCommand only when those checks
 * pass, otherwise returning null or false; deletion passes its id straight through. The default
 * location is created through CreateInventoryLocationAsync, so the same account and entity checks
 * apply to it.
 */
using TorroZo.Common.Entities;
using TorroZo.Common.Inventory;
using TorroZo.Data.Inventory;
using System.Threading.Tasks;

namespace TorroZo.Core.Inventory;

public static class InventoryLocationManager
{
    public static async Task<InventoryLocationCollection> GetInventoryLocationsAsync(int pageIndex, int pageSize,
        long accountId, string locationCode = null, long? parentLocationId = null, string nameKeywords = null,
        EntityStatus? entityStatus = null)
    {
        var result = new InventoryLocationCollection();

        result = await InventoryLocationCommand.GetInventoryLocationsAsync(pageIndex, pageSize, accountId, locationCode,
            parentLocationId, nameKeywords, entityStatus);
        //create inventory locations if exists none 
        if ((result?.Count ?? 0) == 0 && pageIndex <= 0 && (parentLocationId <= 0 || parentLocationId.HasValue == false) &&
            nameKeywords.IsNotNullOrEmpty() == false && locationCode.IsNotNullOrEmpty() == false &&
            (entityStatus.HasValue == false || entityStatus == EntityStatus.Active))
        {
            // The same query runs a second time before anything is created, and any rows it finds
            // are returned instead of adding a default.
            result = await InventoryLocationCommand.GetInventoryLocationsAsync(pageIndex, pageSize, accountId,
                locationCode, parentLocationId, nameKeywords, entityStatus);
            if (result?.Count > 0)
                return result;

            // The default belongs to the account itself: EntityId is set to accountId, and the
            // name is the translated default category name for inventory locations.
            var defaultLocation = new InventoryLocation
            {
                AccountId = accountId,
                Name = await OePresetDataTranslator.TranslateAsync(SelsaBex.DefaultNames.Entities.EntityCategories
                    .DefaultCategoryName(
                        EntityType.InventoryLocations), accountId),
                Status = EntityStatus.Active,
                EntityType = EntityType.InventoryLocations,
                EntityId = accountId,
                SortOrder = 0,
            };
            // LocationCode is derived from the translated name, so it follows whatever text the
            // translator returned.
            defaultLocation.LocationCode = defaultLocation.Name.ToSeoFriendly();
            var defaultLocationResult =
                await CreateInventoryLocationAsync(defaultLocation);
            // If creation returns null, for instance when accountId is not positive and fails the
            // create check, result keeps the empty or null value from the query.
            if (defaultLocationResult is not null)
                result =
                [
                    defaultLocationResult
                ];
        }

        return result;
    }

    public static async Task<InventoryLocation> UpdateInventoryLocationAsync(InventoryLocation location)
    {
        // The property pattern also rejects a null location, and all four values must pass before
        // the store is called.
        if (location is not {Id: > 0, AccountId: > 0, EntityId: > 0, EntityType: EntityType.InventoryLocations})
            return await Task.FromResult<InventoryLocation>(null);
        return await InventoryLocationCommand.UpdateInventoryLocationAsync(location);
    }

    public static Task<bool> ChangeInventoryLocationStatus(long locationId, EntityStatus newStatus)
    {
        return locationId > 0
            ? InventoryLocationCommand.ChangeInventoryLocationStatus(locationId, newStatus)
            : Task.FromResult(false);
    }

    public static Task<InventoryLocation> GetInventoryLocationAsync(long locationId)
    {
        return locationId > 0
            ? InventoryLocationCommand.GetInventoryLocationAsync(locationId)
            : Task.FromResult<InventoryLocation>(null);
    }

    public static Task<InventoryLocation> CreateInventoryLocationAsync(InventoryLocation location,
        bool enforceStatusActive = true)
    {
        // Both AccountId and EntityId must be positive; a null location fails the null-conditional
        // check and yields null.
        return location?.AccountId > 0 && location.EntityId > 0
            ? InventoryLocationCommand.CreateInventoryLocationAsync(location, enforceStatusActive)
            : Task.FromResult<InventoryLocation>(null);
    }

    public static Task<bool> DeleteInventoryLocationAsync(long locationId)
    {
        return InventoryLocationCommand.DeleteInventoryLocationAsync(locationId);
    }
}
