/*
 * The ids and states that result from creating an order: the order, customer, contact, any new
 * user, payment method and transaction, and the payment and order statuses.
 */
using TorroZo.Common.Payments;

namespace TorroZo.Common.Sales;

public class SalesOrderCreationResult
{
    public long OrderId { get; set; }
    public long CustomerId { get; set; }
    public long CustomerContactId { get; set; }
    public long NewUserId { get; set; }
    public long PaymentMethodId { get; set; }
    public long PaymentTransactionId { get; set; }
    public PaymentSolutionType PaymentSolutionType { get; set; }
    public PaymentTransactionResult PaymentTransactionResult { get; set; }
    public PaymentStatus PaymentStatus { get; set; }
    public OrderStatus OrderStatus { get; set; }
}
