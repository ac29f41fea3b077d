/*
 * A collection of navigation items; it adds no members to its base.
 */
namespace TorroZo.Common.Sites;

public class OSiteNavigationItemCollection : BaseEntityCollection<OSiteNavigationItem>;
