namespace TorroZo.Common.Users;

public class TorroZoUser : BaseEntity
{
    public long OwnerAccountId { get; set; }
    public long AssociatedContactId { get; set; }
    public long AssociatedCustomerId { get; set; }
    public string Username { get; set; }
    public string Email { get; set; }
    public string PhoneNumber { get; set; }
    public bool PhoneNumberConfirmed { get; set; }
    public string PasswordHash { get; set; }
    public string SecurityStamp { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public string AssociatedContactFirstName { get; set; }
    public string AssociatedContactLastName { get; set; }
    /// <summary>Accounts the user is a member of besides the owner account; sites it was created through.</summary>
    public List<long> MemberOfAccountIds { get; set; } = new();
    public List<long> SiteIds { get; set; } = new();
}
