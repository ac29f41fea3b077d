/*
 * The members every tag must have, and the kinds of tag owner, where Undefined is the default.
 */
namespace TorroZo.Common.Tags;

public interface ITag
{
    string Name { get; set; }
    long OwnerAccountId { get; set; }
    EntityTagOwnerType OwnerType { get; set; }
    long OwnerEntityId { get; set; }
    int Weight { get; set; }
}

public enum EntityTagOwnerType
{
    Undefined,
    SiteContent
}
