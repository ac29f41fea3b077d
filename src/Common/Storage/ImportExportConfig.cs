namespace TorroZo.Common.Storage;

public class ImportExportConfig
{
    /// <summary>Property alias to CSV header.</summary>
    public List<KeyValuePair<string, string>> CsvHeaderMappers { get; set; } = new();
    /// <summary>Association alias to CSV header.</summary>
    public List<KeyValuePair<string, string>> EntityAssociations { get; set; } = new();
}
