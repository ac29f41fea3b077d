/*
 * One entry of the control panel menu, held as plain settable properties. Children holds entries
 * of the same type, so a menu forms a tree.
 */
namespace TorroZo.Common.Ui.Occ;

public class OccUiNavigationItem
{
    public string Id { get; set; }
    public string Title { get; set; }
    public string Subtitle { get; set; }
    public string Type { get; set; }
    public string Icon { get; set; }
    public string Link { get; set; }
    public string Translate { get; set; }
    public List<OccUiNavigationItem> Children { get; set; }
}
