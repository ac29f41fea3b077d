namespace TorroZo.Common.Taxes;

/// <summary>Which of the order's addresses gives the tax country.</summary>
public enum TaxDependencyType
{
    ShippingAddress,
    BillingAddress
}
