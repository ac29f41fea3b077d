/*
 * States a payment can take; None has value zero, so an unset status reads as None.
 */
namespace TorroZo.Common.Payments;

public enum PaymentStatus
{
    None,
    Pending,
    Paid,
    Authorised,
    PartiallyCaptured,
    Refunded,
    PartiallyRefunded,
    Failed,
    Void,
    Overdue,
    Declined,
    Confirmed
}
