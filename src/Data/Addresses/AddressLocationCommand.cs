/*
 * Builds a four-level location hierarchy from geocoded addresses: country at level 0, region,
 * county, and town at level 3. Each level is stored once by name, level and country name. An
 * existing match is reused before a new row is inserted, and each new row points at the location
 * found one level up.
 */
using TorroZo.Common.Addresses;

namespace TorroZo.Data.Addresses;

public static class AddressLocationCommand
{
    /// <summary>
    /// The index in this array is the stored Level, so reordering it changes the meaning of levels
    /// already saved.
    /// </summary>
    private static readonly string[] LevelTypes = ["country", "administrative_area_level_1", "administrative_area_level_2", "postal_town"];

    /// <summary>The location of that name and level inside the country; when several match, the first only if asked.</summary>
    public static async Task<AddressLocation> FindAddressLocationAsync(string name, string countryName, int level, bool getFirstIfMoreThanOne)
    {
        var found = await EntityStore.ListAsync<AddressLocation>(l => l.Level == level &&
            string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase) &&
            string.Equals(l.CountryName, countryName, StringComparison.OrdinalIgnoreCase));
        // No match, or several matches when getFirstIfMoreThanOne is false, gives null. With two
        // matches and the flag set to true, the first listed is returned.
        return found.Count == 1 || (found.Count > 1 && getFirstIfMoreThanOne) ? found[0] : null;
    }

    public static Task<AddressLocation> GetAddressLocationAsync(long id) => EntityStore.GetAsync<AddressLocation>(id);

    /// <summary>Stores each address's country, region, county and town (town falling back to locality), each under the one above.</summary>
    public static async Task<AddressLocationCollection> SaveAddressLocationAsync(List<GoogleGeoAddress> addresses)
    {
        var saved = new AddressLocationCollection();
        // A null list is treated as empty and yields an empty collection.
        foreach (var address in addresses ?? [])
        {
            var country = address.ComponentName("country");
            // An address with no country component is skipped whole, because every level is keyed
            // by the country name.
            if (country.IsNullOrEmpty()) continue;
            // The parent id carries from one level to the next, and a skipped level leaves it
            // unchanged. For example, an address with no county gets a town whose parent is the
            // region.
            long parentId = 0;
            for (var level = 0; level < LevelTypes.Length; level++)
            {
                var type = LevelTypes[level];
                // Only level 3 falls back to a locality component when no postal_town component
                // exists.
                var component = address.AddressComponents.FirstOrDefault(c => c.Types?.Contains(type) == true) ??
                                (level == 3 ? address.AddressComponents.FirstOrDefault(c => c.Types?.Contains("locality") == true) : null);
                // A missing component or an empty long name skips just this level.
                if (component?.LongName.IsNullOrEmpty() != false) continue;
                // The lookup ignores the parent id, so two same-named regions in one country share
                // one record. Passing true reuses the first of several matches instead of
                // inserting another.
                var location = await FindAddressLocationAsync(component.LongName, country, level, true) ??
                               await EntityStore.InsertAsync(new AddressLocation
                               {
                                   Name = component.LongName, ShortName = component.ShortName, Level = level,
                                   CountryName = country, ParentLocationId = parentId, Status = EntityStatus.Active
                               });
                // A newly inserted location supplies the id from the insert's return value.
                parentId = location.Id;
                // A location shared by several addresses, such as their common country, is
                // returned once.
                if (saved.All(s => s.Id != location.Id)) saved.Add(location);
            }
        }

        return saved;
    }
}
