/*
 * A sales lead of an account with its names, photo file and creation time; the converted ids
 * record the customer, contact and user of its conversion.
 */
namespace TorroZo.Common.Marketing;

public class Lead : BaseEntity
{
    public long OwnerAccountId { get; set; }
    public string Name { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public long PhotoFileItemId { get; set; }
    public long ConvertedCustomerId { get; set; }
    public long ConvertedContactId { get; set; }
    public long ConvertedByUserId { get; set; }
}

public class LeadCollection : BaseEntityCollection<Lead>
{
}
