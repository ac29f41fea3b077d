/*
 * Typed list of payment methods, with no members of its own.
 */
namespace TorroZo.Common.Payments;

public class PaymentMethodCollection : BaseEntityCollection<PaymentMethod>
{
}
