/*
 * Shared base types: a status enum with aliased names, an entity carrying an id, a status and a
 * metadata bag, a list that also carries a total for paging, and the platform exception.
 */
namespace TorroZo.Common;

public enum EntityStatus
{
    /// <summary>
    /// Undefined, UnDefined and Unknown share 0 and Active and Ok share 1, so ToString may print
    /// any of the aliased names for those values.
    /// </summary>
    Undefined = 0,
    UnDefined = Undefined,
    Unknown = Undefined,
    Active = 1,
    Ok = Active,
    InActive = 2,
    Deleted = 3,
    Archived = 4,
    Draft = 5,
    Published = 6,
    Approved = 7,
    AwaitApproval = 8,
    Completed = 9,
    Incomplete = 10,
    Submitted = 11,
    Main = 12,
}

public class BaseEntity
{
    public long Id { get; set; }
    public EntityStatus Status { get; set; }
    public Dictionary<string, object> MetaData { get; set; } = new();
}

public class BaseEntityCollection<T> : List<T>
{
    public int TotalRecordsCount { get; set; }
}

public class TorroZoException : Exception
{
    public TorroZoException(string message, bool isUserFriendly = false) : base(message) { }
    public TorroZoException(string message, int eventId, string eventName) : base(message) { }
}
