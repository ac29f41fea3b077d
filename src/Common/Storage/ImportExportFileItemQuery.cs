/*
 * The paging and filters of an import and export file search: the account and an optional result.
 */
namespace TorroZo.Common.Storage;

public class ImportExportFileItemQuery
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public long AccountId { get; set; }
    public ImportExportFileResult? Result { get; set; }
}
