namespace TorroZo.Common.Addresses;

public class AddressQuery
{
    public long OwnerCustomerId { get; set; }
    /// <summary>Only addresses owned by a customer.</summary>
    public bool CustomerAddressOnly { get; set; }
}
