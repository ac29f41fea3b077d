/*
 * A collection of sites; it adds no members to its base.
 */
namespace TorroZo.Common.Sites;

public class OSiteCollection : BaseEntityCollection<OSite>;
