/*
 * What an address is used for: billing, shipping or other.
 */
namespace TorroZo.Common.Addresses;

public enum AddressPurpose
{
    Billing,
    Shipping,
    Other
}
