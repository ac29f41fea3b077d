namespace TorroZo.Common.Customers;

public class Customer : BaseEntity
{
    public long OwnerAccountId { get; set; }
    public string Name { get; set; }
    public string PrimaryEmail { get; set; }
}

public class CustomerCollection : BaseEntityCollection<Customer>
{
}
