/*
 * Holds four independent lists of navigation items, one for each layout. Each list forms a tree
 * through the items' Children.
 */
namespace TorroZo.Common.Ui.Occ;

/// <summary>The control panel menu, per layout.</summary>
public class OccUiNavigationSetting
{
    public List<OccUiNavigationItem> Default { get; set; }
    public List<OccUiNavigationItem> Compact { get; set; }
    public List<OccUiNavigationItem> Futuristic { get; set; }
    public List<OccUiNavigationItem> Horizontal { get; set; }
}
