/*
 * Where a file is placed: owner account, creator, site, site content, parent file, storage area
 * and subfolder, and whether it is a content's feature image.
 */
namespace TorroZo.Common.Storage;

public class FileItemAssociationData
{
    public long OwnerAccountId { get; set; }
    public long CreatedByUserId { get; set; }
    public long SiteId { get; set; }
    public long SiteContentId { get; set; }
    public long ParentFileItemId { get; set; }
    public StorageType StorageType { get; set; }
    public string SubFolderPath { get; set; }
    public bool IsSiteContentFeatureImage { get; set; }
}
