namespace TorroZo.Common.Addresses;

public class Address : BaseEntity
{
    public long OwnerAccountId { get; set; }
    public long OwnerContactId { get; set; }
    public long OwnerCustomerId { get; set; }
}
