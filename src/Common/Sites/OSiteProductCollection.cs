/*
 * A collection of site products; it adds no members to its base.
 */
namespace TorroZo.Common.Sites;

public class OSiteProductCollection : BaseEntityCollection<OSiteProduct>;
