/*
 * Typed list of payment solutions, with no members of its own.
 */
namespace TorroZo.Common.Payments;

public class PaymentSolutionCollection : BaseEntityCollection<PaymentSolution>
{
}
