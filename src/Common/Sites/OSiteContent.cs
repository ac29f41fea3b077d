using TorroZo.Common.Entities;

namespace TorroZo.Common.Sites;

/// <summary>A page, post or other content of a site; a copy in another language names its original.</summary>
public class OSiteContent : BaseEntity
{
    public long SiteId { get; set; }
    public long AuthorUserId { get; set; }
    public string Name { get; set; }
    public string Content { get; set; }
    public OSiteContentType SiteContentType { get; set; }
    public long DefaultLanguageId { get; set; }
    public long LanguageId { get; set; }
    public long OriginalContentId { get; set; }
    public EntityFieldValueCollection ContentCustomValues { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
}
