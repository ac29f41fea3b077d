/*
 * Typed list of opportunities, with no members of its own.
 */
namespace TorroZo.Common.Sales;

public class OpportunityCollection : BaseEntityCollection<Opportunity>
{
}
