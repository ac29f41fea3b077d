/*
 * A customer's payment method with a vendor account under one payment solution, with its settings
 * kept as JSON text.
 */
namespace TorroZo.Common.Payments;

public class PaymentMethod : BaseEntity
{
    public long PaymentSolutionId { get; set; }
    public PaymentSolutionType SolutionType { get; set; }
    public long VendorAccountId { get; set; }
    public long CustomerId { get; set; }
    public string MethodSettingJson { get; set; }
}
