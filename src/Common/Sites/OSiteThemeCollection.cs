/*
 * A collection of site themes; it adds no members to its base.
 */
namespace TorroZo.Common.Sites;

public class OSiteThemeCollection : BaseEntityCollection<OSiteTheme>;
