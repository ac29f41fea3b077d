/*
 * Typed list of payment transactions, with no members of its own.
 */
namespace TorroZo.Common.Payments;

public class PaymentTransactionCollection : BaseEntityCollection<PaymentTransaction>
{
}
