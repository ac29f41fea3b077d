/*
 * Feed query by account, with an optional status.
 */
namespace TorroZo.Common.Reporting;

public class ProductGeneralFeedQuery
{
    public long AccountId { get; set; }
    public EntityStatus? Status { get; set; }
}
