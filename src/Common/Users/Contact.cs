namespace TorroZo.Common.Users;

public class Contact : BaseEntity
{
    public long OwnerAccountId { get; set; }
    public long AssociatedCustomerId { get; set; }
    public long AssociatedUserId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string PrimaryEmail { get; set; }
    public string AssociatedUserEmail { get; set; }
}

public class ContactCollection : BaseEntityCollection<Contact>
{
}
