namespace TorroZo.Common.Sites;

/// <summary>The promotions a navigation item leads to, as comma separated ids.</summary>
public class OSiteNavigationItemAssociation
{
    public long NavigationItemId { get; set; }
    public string PromotionIdsInString { get; set; }
}
