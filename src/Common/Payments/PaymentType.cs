/*
 * Whether a transaction pays or refunds; Unknown, zero, is the default.
 */
namespace TorroZo.Common.Payments;

public enum PaymentType
{
    Unknown,
    Payment,
    Refund
}
