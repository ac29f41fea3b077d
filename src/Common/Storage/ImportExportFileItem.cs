namespace TorroZo.Common.Storage;

/// <summary>A stored CSV file and the import or export run over it.</summary>
public class ImportExportFileItem : BaseEntity
{
    public long AccountId { get; set; }
    public long FileItemId { get; set; }
    public string EntityFullClassName { get; set; }
    public ImportExportConfig Config { get; set; }
    public ImportExportFileResult Result { get; set; }
    public DateTime? LastExecutionStartOnUtc { get; set; }
    public DateTime? LastExecutionEndOnUtc { get; set; }
    public string LastExecutionLog { get; set; }
}
