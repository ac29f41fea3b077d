/*
 * Cash taken against an order: the amount due, the cash received, and the change.
 */
namespace TorroZo.Common.Payments.Cash;

public class PaymentCashData
{
    public decimal TotalReceivable { get; set; }
    public decimal CashReceipt { get; set; }
    public decimal Change { get; set; }
}
