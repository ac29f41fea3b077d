/*
 * A named event of an account between UTC start and end times, with its collection.
 */
namespace TorroZo.Common.Directory;

public class BusinessEvent : BaseEntity
{
    public long OwnerAccountId { get; set; }
    public string Name { get; set; }
    public DateTime StartsOnUtc { get; set; }
    public DateTime EndsOnUtc { get; set; }
}

public class BusinessEventCollection : BaseEntityCollection<BusinessEvent>
{
}
