/*
 * Turns the current CsvReader row into key/value pairs using an ImportExportConfig's mappings.
 * Each mapping's value names a CSV header and its key names the target. The mapping objects are
 * round-tripped through JSON into a list of string pairs, so their shape must serialize that way.
 * One method yields the raw string cells; the other converts the cells to long ids for
 * associations.
 */
using CsvHelper;
using TorroZo.Common.Storage;

namespace TorroZo.Core.Entities;

public static class SystemEntityExtensions
{
    public static List<KeyValuePair<string, string>> GenerateCsvRowFieldValues(this ImportExportConfig importExportConfig, CsvReader reader)
    {
        var propertyMapperObject = new List<KeyValuePair<string, string>>();
        List<KeyValuePair<string, string>> mappedValues = new List<KeyValuePair<string, string>>();
        // With no mappers the list stays empty, and so does the result.
        if (importExportConfig?.CsvHeaderMappers != null)
            propertyMapperObject = importExportConfig.CsvHeaderMappers.JsonSerialize(true)
                .JsonDeserialize<List<KeyValuePair<string, string>>>(true);
        if (reader != null)
            foreach (var propertyMapper in propertyMapperObject.Where(v => v.Value.IsNotNullOrEmpty()))
            {
                // Reads the cell by header name from the reader's current row, so the caller must
                // already have advanced the reader to a data row.
                var readerValue = reader[propertyMapper.Value];
                var pMapper = new KeyValuePair<string, string>(propertyMapper.Key, readerValue);
                mappedValues.Add(pMapper);
            }

        return mappedValues;
    }
    
    public static List<KeyValuePair<string, long>> GenerateCsvRowFieldAssociationValues(this ImportExportConfig importExportConfig, CsvReader reader)
    {
        var propertyMapperObject = new List<KeyValuePair<string, string>>();
        List<KeyValuePair<string, long>> mappedValues = new List<KeyValuePair<string, long>>();
        if (importExportConfig?.EntityAssociations != null)
            propertyMapperObject = importExportConfig.EntityAssociations.JsonSerialize(true)
                .JsonDeserialize<List<KeyValuePair<string, string>>>(true);
        if (reader != null)
            foreach (var propertyMapper in propertyMapperObject.Where(v => v.Key.IsNotNullOrEmpty() && v.Value.IsNotNullOrEmpty()))
            {
                var readerValue = reader[propertyMapper.Value];
                // Converts the cell to a long with GetLongIntegerValueFromObject before pairing it
                // with the association key.
                var longTypeIntegerValue = readerValue.GetLongIntegerValueFromObject();
                var pMapper = new KeyValuePair<string, long>(propertyMapper.Key, longTypeIntegerValue);
                mappedValues.Add(pMapper);
            }

        return mappedValues;
    }
}
