namespace TorroZo.Common.Sites;

public class OSite : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
    public long SalesChannelId { get; set; }
    public string DefaultDomainName { get; set; }
}
