/*
 * Customer ids a promotion excludes or is limited to; both lists start empty.
 */
namespace TorroZo.Common.Promotions;

public class PromotionAdditionalCriteria
{
    public List<long> ExcludedCustomerIds { get; set; } = new();
    public List<long> LimitedToCustomerIds { get; set; } = new();
}
