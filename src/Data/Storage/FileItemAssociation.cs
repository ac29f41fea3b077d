using TorroZo.Common.Storage;

namespace TorroZo.Data.Storage;

/// <summary>A link of a stored file to a site content (media file or feature image).</summary>
public class FileItemAssociation : BaseEntity
{
    public long FileItemId { get; set; }
    public long OwnerAccountId { get; set; }
    public StorageType StorageType { get; set; }
    public long SiteId { get; set; }
    public long SiteContentId { get; set; }
    public bool IsSiteContentFeatureImage { get; set; }
}
