/*
 * A collection of import and export file items; it adds no members to its base.
 */
namespace TorroZo.Common.Storage;

public class ImportExportFileItemCollection : BaseEntityCollection<ImportExportFileItem>;
