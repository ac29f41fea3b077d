/*
 * A collection of site routes; it adds no members to its base.
 */
namespace TorroZo.Common.Sites;

public class OSiteRouteCollection : BaseEntityCollection<OSiteRoute>;
