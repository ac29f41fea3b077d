/*
 * The paging and filters of a search for a site's navigation items: the parent level, name
 * keywords, status, menu and language, plus a SkipCache flag.
 */
namespace TorroZo.Common.Sites;

public class OSiteNavigationItemSearchQuery
{
    public long SiteId { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    /// <summary>Null or 0: the top level.</summary>
    public long? ParentId { get; set; }
    public string NameKeywords { get; set; }
    public EntityStatus? Status { get; set; }
    public long MenuId { get; set; }
    public long LanguageId { get; set; }
    public bool SkipCache { get; set; }
}
