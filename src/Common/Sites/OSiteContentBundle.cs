using TorroZo.Common.Entities;
using TorroZo.Common.Storage;

namespace TorroZo.Common.Sites;

/// <summary>A content saved with its categories, tags, media files and feature image.</summary>
public class OSiteContentBundle
{
    public OSiteContent SiteContent { get; set; }
    public EntityCategoryCollection Categories { get; set; }
    public SiteContentEntityTagCollection Tags { get; set; }
    public FileItemCollection MediaFiles { get; set; }
    public FileItem FeatureImageFile { get; set; }
}
