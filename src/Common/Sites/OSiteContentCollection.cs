/*
 * A collection of site contents; it adds no members to its base.
 */
namespace TorroZo.Common.Sites;

public class OSiteContentCollection : BaseEntityCollection<OSiteContent>;
