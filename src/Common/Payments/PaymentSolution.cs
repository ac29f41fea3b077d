/*
 * A payment solution set up for an account and site, with its type and its settings kept as JSON
 * text.
 */
namespace TorroZo.Common.Payments;

public class PaymentSolution : BaseEntity
{
    public long AccountId { get; set; }
    public long SiteId { get; set; }
    public string Name { get; set; }
    public PaymentSolutionType SolutionType { get; set; }
    public string SolutionSettingJson { get; set; }
}
