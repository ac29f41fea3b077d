/*
 * A stored file or folder of an account and site, placed under ParentFileId, with its size, type,
 * storage area, public flag, direct access domain and path, and the time it was created.
 */
namespace TorroZo.Common.Storage;

public class FileItem : BaseEntity
{
    public long AccountId { get; set; }
    public long SiteId { get; set; }
    public long CreatedByUserId { get; set; }
    public long ParentFileId { get; set; }
    public string Name { get; set; }
    public string FileExtensionName { get; set; }
    public long FileSize { get; set; }
    public FileType FileType { get; set; }
    public StorageType StorageType { get; set; }
    public bool IsPublic { get; set; }
    public string DirectAccessDomain { get; set; }
    public string DirectAccessPath { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}
