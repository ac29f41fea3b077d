/*
 * Manages measure units through MeasureUnitCommand, checking the arguments on each call. Listing
 * carries the only extra logic. When an account has no units and the query is unfiltered, five
 * defaults are seeded: Unit, Piece, Pair, Box and Pack. Their names are translated for that
 * account, they are created through CreateUnitAsync, and they are returned as the page. Other
 * rejected requests return completed tasks holding null, false or an empty collection.
 */
using OeCore.Caching;
using OeCore.Presets;
using TorroZo.Common.Inventory;
using TorroZo.Data.Inventory;
using TorroZo.Restme;

namespace TorroZo.Core.Inventory;

public class MeasureUnitManager
{
    /// <summary>
    /// Creation accepts only a unit whose Id is still 0; any other Id, including a negative one,
    /// returns null. AccountId and Name are not checked here, and the seeding below sets both
    /// itself.
    /// </summary>
    public static Task<MeasureUnit?> CreateUnitAsync(MeasureUnit? unit)
    {
        if (unit == null || unit.Id != 0L)
        {
            return Task.FromResult<MeasureUnit?>(null);
        }

        return MeasureUnitCommand.CreateUnitAsync(unit);
    }

    /// <summary>
    /// Updates need a positive Id, a positive AccountId and a Name that passes IsNotNullOrEmpty.
    /// </summary>
    public static Task<MeasureUnit?> UpdateUnitAsync(MeasureUnit? unit)
    {
        if (unit            != null &&
            unit.Id         > 0 &&
            unit?.AccountId > 0 &&
            unit               != null &&
            unit.Name.IsNotNullOrEmpty())
        {
            return MeasureUnitCommand.UpdateUnitAsync(unit);
        }

        return Task.FromResult<MeasureUnit?>(null);
    }

    public static Task<MeasureUnit?> GetUnitAsync(long unitId)
    {
        if (unitId > 0L)
        {
            return MeasureUnitCommand.GetUnitAsync(unitId);
        }

        return Task.FromResult<MeasureUnit?>(null);
    }

    /// <summary>
    /// Only Active units are requested. Seeding happens only when accountId is positive and the
    /// fetched page holds no units. units?.Count &gt; 0 is false for a null result, so a null
    /// result also leads to seeding.
    /// </summary>
    public static async Task<MeasureUnitCollection?> GetUnitsAsync(int           pageIndex, int pageSize,
                                                                   long accountId = 0L, long unitGroupId = 0L,
                                                                   string? unitName = null)
    {
        var units = await MeasureUnitCommand.GetUnitsAsync(pageIndex, pageSize, accountId, unitGroupId,
                                                           unitName, EntityStatus.Active);
        // A filtered query that finds nothing, or a page past the last, returns as is, so only an
        // unfiltered lookup with no units at all for an account triggers seeding.
        if (units?.TotalRecordsCount > 0 || unitGroupId != 0L || unitName.IsNotNullOrEmpty())
        {
            return units;
        }

        if (accountId > 0L)
        {
            if (false == units?.Count > 0)
            {
                // Creates each default unit in turn, awaiting the translations of its singular and
                // plural names for the account. A creation that returns null is left out of the
                // collection built below.
                var unit1 = await CreateUnitAsync(new MeasureUnit()
                {
                    AccountId  = accountId,
                    Name       = await OePresetDataTranslator.TranslateAsync("Unit"    , accountId),
                    Status     = EntityStatus.Active,
                    PluralName = await OePresetDataTranslator.TranslateAsync("Units"   , accountId)
                });
                var unit2 = await CreateUnitAsync(new MeasureUnit()
                {
                    AccountId  = accountId,
                    Name       = await OePresetDataTranslator.TranslateAsync("Piece"   , accountId),
                    Status     = EntityStatus.Active,
                    PluralName = await OePresetDataTranslator.TranslateAsync("Pieces"  , accountId)
                });
                var unit3 = await CreateUnitAsync(new MeasureUnit()
                {
                    AccountId  = accountId,
                    Name       = await OePresetDataTranslator.TranslateAsync("Pair"    , accountId),
                    Status     = EntityStatus.Active,
                    PluralName = await OePresetDataTranslator.TranslateAsync("Pairs"   , accountId)
                });
                var unit4 = await CreateUnitAsync(new MeasureUnit()
                {
                    AccountId  = accountId,
                    Name       = await OePresetDataTranslator.TranslateAsync("Box"     , accountId),
                    Status     = EntityStatus.Active,
                    PluralName = await OePresetDataTranslator.TranslateAsync("Boxes"   , accountId)
                });
                var unit5 = await CreateUnitAsync(new MeasureUnit()
                {
                    AccountId  = accountId,
                    Name       = await OePresetDataTranslator.TranslateAsync("Pack"    , accountId),
                    Status     = EntityStatus.Active,
                    PluralName = await OePresetDataTranslator.TranslateAsync("Packs"   , accountId)
                });
                // The returned collection holds only the units that were actually created, so a
                // partial failure can give fewer than five units, or none.
                units = new MeasureUnitCollection();
                if (unit1 != null)
                {
                    units.Add(unit1);
                }

                if (unit2 != null)
                {
                    units.Add(unit2);
                }

                if (unit3 != null)
                {
                    units.Add(unit3);
                }

                if (unit4 != null)
                {
                    units.Add(unit4);
                }

                if (unit5 != null)
                {
                    units.Add(unit5);
                }

                return units;
            }
        }


        // Reached when accountId is 0 or less, or when the page holds units although
        // TotalRecordsCount is not positive. No seeding happens in either case.
        return new MeasureUnitCollection();
    }

    public static Task<bool> DeleteUnitAsync(long unitId)
    {
        if (unitId > 0L)
        {
            return MeasureUnitCommand.DeleteUnitAsync(unitId);
        }

        return Task.FromResult(false);
    }
}
