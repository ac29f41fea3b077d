namespace TorroZo.Common.Sales;

public enum OrderStatus
{
    Pending,
    Processing,
    Completed,
    Cancelled,
    Archived
}
