namespace TorroZo.Common.Sales;

public class SalesChannel : BaseEntity
{
    public long AccountId { get; set; }
    public string Name { get; set; }
    public long DefaultCustomerGroupId { get; set; }
}
