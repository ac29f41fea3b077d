/*
 * A named campaign type of an account, tied to a user role id.
 */
namespace TorroZo.Common.Marketing;

public class CampaignType : BaseEntity
{
    public long AccountId { get; set; }
    public long UserRoleId { get; set; }
    public string Name { get; set; }
}

public class CampaignTypeCollection : BaseEntityCollection<CampaignType>
{
}
