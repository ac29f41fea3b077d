/*
 * A CSV file read into its header names and its rows of field values.
 */
namespace TorroZo.Common.Storage;

public class CsvFileSnapshot
{
    public List<string> Headers { get; set; }
    public List<string[]> Records { get; set; }
}
