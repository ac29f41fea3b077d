namespace TorroZo.Common.Customers;

public class Customer : BaseEntity
{
    public long OwnerAccountId { get; set; }
    public string OwnerAccountName { get; set; }
    public string AssociatedAccountName { get; set; }
    public long AssociatedSalesChannelId { get; set; }
    public string Name { get; set; }
    public string City { get; set; }
    public string Country { get; set; }
    public string OfficePhone { get; set; }
    public string WebsiteUrl { get; set; }
    public string PrimaryEmail { get; set; }
    public DateTime CreatedOnUtc { get; set; }
}

public class CustomerCollection : BaseEntityCollection<Customer>
{
}
