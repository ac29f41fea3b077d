namespace TorroZo.Common.Payments;

public enum PaymentStatus
{
    Pending,
    Paid,
    Failed
}
