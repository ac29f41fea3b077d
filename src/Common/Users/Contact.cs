/*
 * A stored contact and its typed collection. The contact links by numeric id to its owner account
 * and to the associated account, user, customer, lead and opportunity, and to the user and user
 * contact it is assigned to. AssociatedUserEmail sits beside those ids as plain text.
 */
namespace TorroZo.Common.Users;

public class Contact : BaseEntity
{
    public long OwnerAccountId { get; set; }
    public long AssociatedAccountId { get; set; }
    public long AssociatedUserId { get; set; }
    public long AssignedToUserId { get; set; }
    public long AssignedToUserContactId { get; set; }
    public long AssociatedCustomerId { get; set; }
    public long AssociatedLeadId { get; set; }
    public long AssociatedOpportunityId { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string PrimaryEmail { get; set; }
    public string MobileNumber { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public DateTime UpdatedOnUtc { get; set; }
    public string AssociatedUserEmail { get; set; }
}

public class ContactCollection : BaseEntityCollection<Contact>
{
}
