/*
 * A weighted tag that implements ITag and is owned by an entity of an account, together with a
 * collection of such tags that adds no members.
 */
using TorroZo.Common.Tags;

namespace TorroZo.Common.Sites;

public class SiteContentEntityTag : BaseEntity, ITag
{
    public string Name { get; set; }
    public long OwnerAccountId { get; set; }
    public EntityTagOwnerType OwnerType { get; set; }
    public long OwnerEntityId { get; set; }
    public int Weight { get; set; }
}

public class SiteContentEntityTagCollection : BaseEntityCollection<SiteContentEntityTag>
{
}
