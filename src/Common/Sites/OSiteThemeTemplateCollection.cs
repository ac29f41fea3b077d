/*
 * A collection of theme templates; it adds no members to its base.
 */
namespace TorroZo.Common.Sites;

public class OSiteThemeTemplateCollection : BaseEntityCollection<OSiteThemeTemplate>;
