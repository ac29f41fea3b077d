/*
 * Paged filter for campaign types by account and user role.
 */
namespace TorroZo.Common.Marketing;

public class CampaignTypeQuery : BaseQuery
{
    public long AccountId { get; set; }
    public long UserRoleId { get; set; }
}
