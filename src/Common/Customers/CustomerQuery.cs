namespace TorroZo.Common.Customers;

/// <summary>Filters of a customer listing; 0, null or empty = any. PageSize 0 = all.</summary>
public class CustomerQuery
{
    public long OwnerAccountId { get; set; }
    public EntityStatus? Status { get; set; }
    public long[] CustomerGroupIds { get; set; }
    public string Keywords { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}
