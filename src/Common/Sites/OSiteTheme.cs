namespace TorroZo.Common.Sites;

/// <summary>A theme a site bought: its copy of a theme template.</summary>
public class OSiteTheme : BaseEntity
{
    public long SiteId { get; set; }
    public long ThemeTemplateId { get; set; }
    public string Name { get; set; }
    public int TemplateVersion { get; set; }
}
