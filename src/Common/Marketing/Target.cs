/*
 * A prospect of an account, assigned to a user, with its photo, creation time and the lead it
 * converted into.
 */
namespace TorroZo.Common.Marketing;

public class Target : BaseEntity
{
    public long OwnerAccountId { get; set; }
    public string Name { get; set; }
    public DateTime CreatedOnUtc { get; set; }
    public long PhotoFileItemId { get; set; }
    public long AssignedToUserId { get; set; }
    public long ConvertedLeadId { get; set; }
}

public class TargetCollection : BaseEntityCollection<Target>
{
}
