/*
 * Storage areas, file kinds and the states of an import or export run. AzureBlob is an alias of
 * BizGeneric with the same value, 3, so the two compare equal and a stored 3 cannot tell them
 * apart.
 */
namespace TorroZo.Common.Storage;

public enum StorageType
{
    NotDefined = 0,
    Reserved = 1,
    Purchase = 2,
    BizGeneric = 3,
    BizDiagram = 4,
    BizReport = 5,
    Product = 6,
    SiteCss = 7,
    SiteThemes = 8,
    WebsiteMediaBank = 9,
    Temp = 10,
    ExportImportFileStore = 11,
    Test = 12,
    SiteContent = 13,
    SearchEngine = 14,
    // Sales documents are kept "in blob storage": the business data store.
    AzureBlob = BizGeneric
}

public enum FileType
{
    Unknown = 0,
    GenericFile = 1,
    Folder = 2
}

public enum ImportExportFileResult
{
    NotStarted = 0,
    Running = 1,
    Succeeded = 2,
    Failed = 3
}
